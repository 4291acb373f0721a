/*
 * Helpers that prepare a route group. Each ConfigureEndpoint overload builds a SecurityAttribute
 * for the group and an API version set named after the endpoint without "Endpoint". It also builds
 * the base route pattern. The route starts with the area name unless that equals the endpoint
 * name, and ends with a version segment that Asp.Versioning fills in. The returned attribute and
 * version set match the parameters that WithSecurityOperation takes.
 */
using Asp.Versioning.Builder;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Routing;
using System;
using System.Diagnostics.CodeAnalysis;
using WelnoNix.Core.Security.Attributes;
using WelnoNix.Core.Security.Extensions;

namespace WelnoNix.Core.Security.Bases
{
    [ExcludeFromCodeCoverage]
    public static class BaseEndpointStatic
    {
        public static (ApiVersionSet apiVersionGroup, string endpoint, SecurityAttribute attribute) ConfigureEndpoint(
            this IEndpointRouteBuilder app, Type endpoint, string microserviceId, string name, string areaName, double version, string summary)
        {
            // GropuName mirrors the area name; DisplayIconClass, ShowDisplayAction,
            // NavigationRoute and ParentEndpoint stay unset.
            var attribute = new SecurityAttribute()
            {
                Name = name,
                AreaName = areaName,
                Version = version,
                Summary = summary,
                MicroserviceId = microserviceId,
                GropuName = areaName
            };

            string groupName = Display(endpoint);
            var apiVersionSet = app.NewApiVersionSet(groupName).Build();

            return (apiVersionSet, GetBaseEndpoint(endpoint, areaName), attribute);
        }

        public static (ApiVersionSet apiVersionGroup, string endpoint, SecurityAttribute attribute) ConfigureEndpoint(
            this IEndpointRouteBuilder app, string endpoint, string microserviceId, string name, string areaName, double version, string summary)
        {
            var attribute = new SecurityAttribute()
            {
                Name = name,
                AreaName = areaName,
                Version = version,
                Summary = summary,
                MicroserviceId = microserviceId,
                GropuName = areaName
            };

            string groupName = Display(endpoint) ?? "";
            var apiVersionSet = app.NewApiVersionSet(groupName).Build();

            return (apiVersionSet, GetBaseEndpoint(endpoint, areaName), attribute);
        }


        public static string Display(Type endpoint)
        {
            // Removes every case-sensitive occurrence, not only a suffix: "UserEndpoint" becomes
            // "User", and "EndpointsEndpoint" becomes "s".
            return endpoint.Name.Replace("Endpoint", "");
        }

        public static string Display(string endpoint)
        {
            return endpoint.Replace("Endpoint", "");
        }


        public static string GetBaseEndpoint(Type endpoint, string areaName)
        {
            var endpointName = Display(endpoint);
            // Example: area "Files" with type "FileEndpoint" gives
            // "/Files/File/v{version:apiVersion}". Area "file" gives
            // "/File/v{version:apiVersion}", since the comparison ignores case. The doubled braces
            // produce literal braces.
            return areaName.Equals(endpointName, StringComparison.OrdinalIgnoreCase) ? $"/{endpointName}/v{{version:apiVersion}}" : $"/{areaName}/{endpointName}/v{{version:apiVersion}}";
        }
        public static string GetBaseEndpoint(string endpoint, string areaName)
        {
            var endpointName = Display(endpoint);
            // Same rule as the Type overload, applied to a name given as text.
            return areaName.Equals(endpointName, StringComparison.OrdinalIgnoreCase) ? $"/{endpointName}/v{{version:apiVersion}}" : $"/{areaName}/{endpointName}/v{{version:apiVersion}}";
        }
    }
}
