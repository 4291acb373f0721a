/*
 * Configures an endpoint as a named, versioned, documented operation. It attaches a
 * SecurityAttribute describing the operation, derived from the parent group's attribute. The steps
 * are: validate inputs, name the route, store the Swagger operation, and take the version from the
 * parent. It then sets anonymous or Bearer access, adds any extra policies, documents a 500
 * problem response, and tags the route with the parent's area.
 */
using Asp.Versioning;
using Asp.Versioning.Builder;
using WelnoNix.Core.Entities.Exceptions.ValueObjects;
using WelnoNix.Core.Security.Attributes;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Swashbuckle.AspNetCore.Annotations;
using System;
using System.Diagnostics.CodeAnalysis;


namespace WelnoNix.Core.Security.Extensions
{
    [ExcludeFromCodeCoverage]
    public static class SecurityOperationBuilderExtensions
    {
        public static T WithSecurityOperation<T>(
       this T builder,
       SecurityAttribute parentEndpoint,
       ApiVersionSet apiVersionSet,
       string name,
       SwaggerOperationAttribute swaggerOperation,
       bool? isAllowAnonymous = true,
       bool? showDisplayAction = default,
       string? navigationRoute = null,
       List<string>? policies = null)
       where T : IEndpointConventionBuilder
        {
            ArgumentNullException.ThrowIfNull(builder);
            ArgumentException.ThrowIfNullOrWhiteSpace(name);
            // A description is mandatory, so operations without one fail at startup instead of
            // producing undocumented routes.
            ArgumentException.ThrowIfNullOrWhiteSpace(swaggerOperation.Description);


            builder.WithName(name);
            builder.WithMetadata(swaggerOperation);

            // The version comes from the parent, so every operation in a group shares the group's
            // version.
            builder.WithApiVersionSet(apiVersionSet).HasApiVersion(new ApiVersion(parentEndpoint.Version));
            // Anonymous is the default: both null and true allow anonymous access, and only an
            // explicit false requires Bearer.
            if (isAllowAnonymous == null || isAllowAnonymous == true)
                builder.AllowAnonymous();
            else
            {
                AddPolicyAuthentication(builder);
            }

            // Each policy is added separately, so all of them must pass. On anonymous routes
            // AllowAnonymous makes the authorization middleware skip them.
            policies?.ForEach(pol => builder.RequireAuthorization(pol));

            builder.WithMetadata(new ProducesResponseTypeAttribute(typeof(Problem), StatusCodes.Status500InternalServerError, "application/problem+json"));

            // Summary comes from the Swagger operation and the icon from the parent; GropuName
            // stays unset here.
            var attr = new SecurityAttribute()
            {
                Name = name,
                AreaName = parentEndpoint.AreaName,
                Summary = swaggerOperation.Summary,
                Version = parentEndpoint.Version,
                ParentEndpoint = parentEndpoint,
                DisplayIconClass = parentEndpoint.DisplayIconClass,
                MicroserviceId = parentEndpoint.MicroserviceId,
                ShowDisplayAction = showDisplayAction,
                NavigationRoute = navigationRoute,
            };

            // Tagging by area groups the operation under that area in the generated OpenAPI
            // document.
            builder.WithMetadata(attr).WithTags(attr.AreaName);
            return builder;
        }


        private static void AddPolicyAuthentication<T>(T builder) where T : IEndpointConventionBuilder
        {

            builder.WithMetadata(new ProducesResponseTypeAttribute(typeof(Problem), StatusCodes.Status401Unauthorized, "application/problem+json"));
            builder.WithMetadata(new ProducesResponseTypeAttribute(typeof(Problem), StatusCodes.Status403Forbidden, "application/problem+json"));
            builder.RequireAuthorization("Bearer");
        }
    }
}
