/*
 * Helpers for API description setup: a resolver that merges conflicting actions into a single
 * description, and a fixed description text chosen by version. Three internal constants hold
 * service, company and site names.
 */
using Microsoft.AspNetCore.Mvc.ApiExplorer;

namespace WelnoNix.Core.OpenApi.ValueObject.Options;

/// <summary>
/// Represents a helper class for Swagger settings related to the Core MiddleWare API.
/// </summary>
public static class SwaggerHelper
{
    internal const string NameServices = "Northwind.Core.MiddleWareConfigurationsAPI";
    internal const string NameCompany = "Northwind Telecom";
    internal const string UrlCompany = "https://www.northwind.example/";

    public static Func<IEnumerable<ApiDescription>, ApiDescription> ConflictingActionsResolver()
        =>  apiDescriptions =>
            {
                // An array input is reused as it is, and any other sequence is copied once so it
                // is not enumerated twice; an empty input makes First throw.
                var _descriptions = apiDescriptions as ApiDescription[] ?? [.. apiDescriptions];
                var result = _descriptions.First();

                // Materialized before the Clear below; a lazy query would read the first
                // description's already-cleared list and lose its parameters.
                var parameters = _descriptions.SelectMany(d => d.ParameterDescriptions).ToList();
                result.ParameterDescriptions.Clear();

                parameters.ForEach(p =>
                {
                    // The first occurrence of each name wins and is copied into a new description.
                    // For example, A(id, name) and B(id, page) give id, name, page.
                    if (result.ParameterDescriptions.All(x => x.Name != p.Name))
                        result.ParameterDescriptions.Add(
                            new ApiParameterDescription
                            {
                                Name = p.Name,
                                ParameterDescriptor = p.ParameterDescriptor,
                                Source = p.Source,
                                Type = p.Type,
                                ModelMetadata = p.ModelMetadata,
                                BindingInfo = p.BindingInfo,
                                RouteInfo = p.RouteInfo,
                                IsRequired = p.IsRequired,
                                DefaultValue = p.DefaultValue
                            }
                        );
                });
                return result;
            };

    /// <summary>
    /// Only exact 1 or 2 produce text, such as "v1" for 1; any other value, for example 1.5, gives
    /// an empty string.
    /// </summary>
    internal static string GetDescription(double version)
        => version switch
        {
            1 => string.Format("Servicio REST v{0}, que se usa como Backend de las aplicaciones de la compañía.", version),
            2 => string.Format("Servicio REST v{0}, que se usa como Backend de las aplicaciones de la compañía.", version),
            _ => string.Empty
        };
}
