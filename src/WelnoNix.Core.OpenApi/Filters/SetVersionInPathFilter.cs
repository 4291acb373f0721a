using Microsoft.OpenApi;
using Swashbuckle.AspNetCore.SwaggerGen;

namespace WelnoNix.Core.OpenApi.Filters;

/// <summary>
/// Represents the Swagger/Swashbuckle document filter used to add 'versioning' to the path of each registered service.
/// </summary>
public class SetVersionInPathFilter : IDocumentFilter
{
    /// <summary>
    /// Applies the filter to the specified Swagger document using the specified context.
    /// </summary>
    /// <param name="swaggerDoc">The Swagger document to apply the filter to.</param>
    /// <param name="context">The current document filter context.</param>
    public void Apply(OpenApiDocument swaggerDoc, DocumentFilterContext context)
    {
        OpenApiPaths paths = swaggerDoc.Paths;
        // A fresh collection is built because keys cannot be changed in place.
        OpenApiPaths copy = [];
        foreach(var path in paths) 
        {
            // For example, "/orders" with version "1.0" becomes "/orders?api-version=1.0".
            var key = path.Key + "?api-version=" + swaggerDoc.Info.Version;
            var pathValue = path.Value;
            copy.Add(key, pathValue);
        }
        swaggerDoc.Paths = copy;

    }
}
