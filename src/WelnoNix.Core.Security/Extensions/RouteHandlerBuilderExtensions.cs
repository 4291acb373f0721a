/*
 * Extends a minimal-API route builder with one call that sets versioning, name, authorization and
 * documented responses. It applies the optional version set and declares version 1.0 unless a date
 * version is given. It then either allows anonymous access or requires the Bearer policy plus the
 * named permission policy. It records 500 and 400 problem responses, adds 401 and 403 only for
 * protected routes, and ends by declaring the success type.
 */
using Asp.Versioning;
using Asp.Versioning.Builder;
using WelnoNix.Core.Entities.Exceptions.ValueObjects;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using System;
using System.Linq;

namespace WelnoNix.Core.Security.Extensions
{
    public static class RouteHandlerBuilderExtensions
    {
        /// <summary>
        /// Marca el endpoint con los metadatos requeridos por los generadores de OpenAPI,
        /// aplica versionado y middlewares de seguridad.
        /// </summary>
        public static RouteHandlerBuilder Produces<TResponse>(
            this RouteHandlerBuilder builder,
            string? permission,
            string? name = null,
            int statusCode = StatusCodes.Status200OK,
            string? description = null,
            string contentType = "application/json",
            ApiVersionSet? apiVersion = null,
            DateOnly? version = null,
            bool isAllowAnonymous = false,
            params string[] additionalContentTypes)
        {

            if (apiVersion is not null)
            {
                builder.WithApiVersionSet(apiVersion);
            }      // 👈 aplica el ApiVersionSet

            if (version.HasValue)
            {
                // A DateOnly becomes a date-based group version instead of a numeric major.minor
                // one.
                builder.HasApiVersion(new ApiVersion(version.Value));
            }
            else
            {
                builder.HasApiVersion(new ApiVersion(1, 0));
            }


            if (!string.IsNullOrEmpty(name))
                builder.WithName(name);

            // Anonymous routes skip both policies and do not document 401 or 403.
            if (isAllowAnonymous)
                builder.AllowAnonymous();
            else
            {
                AddPolicyAuthentication(builder);
                // The permission name goes through DynamicAuthorizationPolicyProvider. With a dot
                // it becomes a PermissionRequirement; otherwise it must be a registered policy.
                // Policies accumulate, so Bearer and this one must both pass.
                builder.RequireAuthorization(permission);

            }

            builder.WithMetadata(new ProducesResponseTypeAttribute(typeof(Problem), StatusCodes.Status500InternalServerError, "application/problem+json"));
            builder.WithMetadata(new ProducesResponseTypeAttribute(typeof(Problem), StatusCodes.Status400BadRequest, "application/problem+json"));


            // This resolves to the framework overload, not to this method, because an int cannot
            // bind to the permission string parameter.
            builder.Produces<TResponse>(statusCode, contentType, additionalContentTypes);

            return builder;
        }

        /// <summary>
        /// Documents 401 and 403 problem responses and requires the Bearer policy.
        /// </summary>
        private static void AddPolicyAuthentication<T>(T builder) where T : IEndpointConventionBuilder
        {
            builder.WithMetadata(new ProducesResponseTypeAttribute(typeof(Problem), StatusCodes.Status401Unauthorized, "application/problem+json"));
            builder.WithMetadata(new ProducesResponseTypeAttribute(typeof(Problem), StatusCodes.Status403Forbidden, "application/problem+json"));
            builder.RequireAuthorization("Bearer");
        }

        private static string ToPascalCase(string value)
        {
            if (string.IsNullOrWhiteSpace(value))
                return string.Empty;

            var parts = value.Split(new[] { '-', '_', ' ' }, StringSplitOptions.RemoveEmptyEntries);

            for (int i = 0; i < parts.Length; i++)
            {
                var part = parts[i];
                if (part.Length == 0) continue;

                var head = char.ToUpperInvariant(part[0]);
                var tail = part.Length > 1 ? part.Substring(1).ToLowerInvariant() : string.Empty;
                parts[i] = head + tail;
            }

            return string.Concat(parts);
        }
    }
}
