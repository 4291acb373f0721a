using Asp.Versioning;
using Microsoft.AspNetCore.Mvc.Abstractions;
using Microsoft.AspNetCore.Mvc.ApiExplorer;

namespace WelnoNix.Core.OpenApi.Extensions;

/// <summary>
/// Provides extension methods for <see cref="ActionDescriptor"/>.
/// </summary>
public static class ActionDescriptorExtension
{
    /// <summary>
    /// Gets the API version model from the specified action descriptor.
    /// </summary>
    /// <param name="actionDescriptor">The action descriptor.</param>
    /// <returns>The <see cref="ApiVersionModel"/> if found; otherwise, null.</returns>
    public static ApiVersionModel? GetApiVersion(this ActionDescriptor actionDescriptor) 
        => actionDescriptor?.Properties.FirstOrDefault(w => ((Type)w.Key).Equals(typeof(ApiVersionModel))).Value as ApiVersionModel;
    
    /// <summary>
    /// Determines whether the API version of the specified API description matches the document name.
    /// </summary>
    /// <param name="docName">The name of the document to compare against.</param>
    /// <param name="apiDescription">The API description containing version information.</param>
    /// <returns>True if the API version matches the document name or if no version is specified; otherwise, false.</returns>
    public static bool GetPredicate(string docName, ApiDescription apiDescription)
    {
        // The action descriptor may be null, in which case no version model is found.
        var apiModel = apiDescription.ActionDescriptor?.GetApiVersion();
        // Actions without a version model are included in every document.
        if (apiModel == null) return true;
        // Declared versions take precedence over implemented ones. Document names are "v" plus the
        // version text, so a version printing as 1.0 matches "v1.0".
        if (apiModel.DeclaredApiVersions.Any()) return apiModel.DeclaredApiVersions.Any(version => $"v{version}".Equals(docName));
        else return apiModel.ImplementedApiVersions.Any(version => $"v{version}".Equals(docName));
    }
}
