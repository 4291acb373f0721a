using Microsoft.OpenApi;
using Swashbuckle.AspNetCore.SwaggerGen;

namespace WelnoNix.Core.OpenApi.Filters;

/// <summary>
/// Represents the Swagger/Swashbuckle document filter used to replace the `v{version}` placeholder with the exact API version value in the path.
/// </summary>
public class ReplaceVersoinWithExactValueInPath : IDocumentFilter
{
    /// <summary>
    /// Applies the filter to the specified Swagger document using the specified context.
    /// </summary>
    /// <param name="swaggerDoc">The Swagger document to apply the filter to.</param>
    /// <param name="context">The current document filter context.</param>
    public void Apply(OpenApiDocument swaggerDoc, DocumentFilterContext context)
    {
        var paths = swaggerDoc.Paths;
        // Keys cannot be renamed in place, so a new collection is filled while iterating the old
        // one.
        swaggerDoc.Paths = new OpenApiPaths();
        
        foreach(var path in paths)
        {
            // For example, Info.Version "1.0" turns "/api/v{version}/orders" into
            // "/api/v1.0/orders". Two templates that resolve to the same key make Add throw.
            var version = "v" + swaggerDoc.Info.Version;
            string key = path.Key.Replace("v{version}", version);
            var pathValue = path.Value;
            swaggerDoc.Paths.Add(key, pathValue);
        }
    }
}
