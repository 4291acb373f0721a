using Microsoft.OpenApi;
using Swashbuckle.AspNetCore.SwaggerGen;

namespace WelnoNix.Core.OpenApi.Filters;

/// <summary>
/// Represents the Swagger/Swashbuckle operation filter used to remove the 'version' parameter from operations.
/// </summary>
public class RemoveVersionParameterFilter : IOperationFilter
{
    /// <summary>
    /// Applies the filter to the specified operation using the specified context.
    /// </summary>
    /// <param name="operation">The operation to apply the filter to.</param>
    /// <param name="context">The current operation filter context.</param>
    public void Apply(OpenApiOperation operation, OperationFilterContext context)
    {
        // The name match is case-sensitive. SingleOrDefault throws if more than one parameter is
        // named "version".
        var versionParameter = operation?.Parameters?.SingleOrDefault(param => param.Name == "version");
        operation?.Parameters?.Remove(versionParameter);
    }
}
