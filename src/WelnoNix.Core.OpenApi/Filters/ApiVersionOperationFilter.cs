using Asp.Versioning;
using Asp.Versioning.ApiExplorer;
using WelnoNix.Core.OpenApi.Extensions;
using Microsoft.OpenApi;
using Swashbuckle.AspNetCore.SwaggerGen;

namespace WelnoNix.Core.OpenApi.Filters;

/// <summary>
/// Represents the Swagger/Swashbuckle operation filter used to document the implicit API version parameter.
/// </summary>
public class ApiVersionOperationFilter : IOperationFilter
{
    /// <summary>
    /// Applies the filter to the specified operation using the specified context.
    /// </summary>
    /// <param name="operation">The operation to apply the filter to.</param>
    /// <param name="context">The current operation filter context.</param>
    public void Apply(OpenApiOperation operation, OperationFilterContext context)
    {
        // Any null along the context chain yields no version model.
        var apiModel = context?.ApiDescription?.ActionDescriptor?.GetApiVersion();
        // Operations without a version model are left unchanged.
        if(apiModel == null) return;

        // Declared versions take precedence over implemented ones, matching GetPredicate.
        if(apiModel.DeclaredApiVersions.Any())
        {
            _ = apiModel.DeclaredApiVersions.Select(version => $"v={version}").ToList();
            return;
        }
        _ = apiModel.ImplementedApiVersions.Select(version => $"v={version}").ToList();
    }
}
