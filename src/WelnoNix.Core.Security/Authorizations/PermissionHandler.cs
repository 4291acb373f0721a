/*
 * Decides PermissionRequirement checks by reading an authenticated user's "scope" claims. Each
 * claim value is either a JSON string array or a single permission. Values are trimmed, blanks are
 * dropped and duplicates are removed case-insensitively. The requirement succeeds when a
 * permission equals the full required name or the segment after its first dot. In every other case
 * the context is failed, including when no HTTP request is in progress.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;


namespace WelnoNix.Core.Security.Authorizations
{
    public sealed class PermissionHandler : AuthorizationHandler<PermissionRequirement>
    {
        /// <summary>
        /// Used only to check that a request is in progress; the user itself comes from the
        /// authorization context.
        /// </summary>
        private IHttpContextAccessor ac;
        public PermissionHandler(IHttpContextAccessor httpContextAccessor)
        {
            ac = httpContextAccessor;
        }

        protected override Task HandleRequirementAsync(AuthorizationHandlerContext context, PermissionRequirement requirement)
        {
            if (ac.HttpContext == null)
            {
                context.Fail();
                return Task.CompletedTask;
            }

            var user = context.User;

            // Anonymous or missing principals are failed outright rather than left undecided.
            if (user is null || user.Identity?.IsAuthenticated != true)
            {
                context.Fail();
                return Task.CompletedTask;
            }

            var requiredPermission = requirement.Permission ?? string.Empty;
            // Takes only the second dot-separated segment: "File.Get" gives "Get", and "A.B.C"
            // gives "B". A trailing dot gives an empty string, which never matches because blank
            // permissions are filtered out.
            var methodOnly = requiredPermission.Contains('.')
                ? requiredPermission.Split('.')[1]
                : requiredPermission;

            // Obtiene permisos desde claim "scope":
            //  - Si el valor parece JSON array => lo parsea
            //  - Si no, lo toma como único valor
            IEnumerable<string> userPermissions = user.Claims
                .Where(c => c.Type == "scope")
                .SelectMany(c =>
                {
                    // The query is lazy, so claims are parsed again by each Contains check below.
                    var v = c.Value?.Trim();
                    if (string.IsNullOrWhiteSpace(v)) return Enumerable.Empty<string>();

                    if (v.StartsWith('[') && v.EndsWith(']'))
                    {
                        try
                        {
                            return JsonSerializer.Deserialize<string[]>(v) ?? Array.Empty<string>();
                        }
                        catch
                        {
                            // Bracketed text that is not a valid string array is kept whole as a
                            // single permission.
                            return new[] { v };
                        }
                    }
                    return new[] { v };
                })
                .Select(s => s.Trim())
                .Where(s => !string.IsNullOrWhiteSpace(s))
                .Distinct(StringComparer.OrdinalIgnoreCase);

            // Coincidencias aceptadas:
            // a) coincidencia exacta del literal full-string
            if (userPermissions.Contains(requiredPermission, StringComparer.OrdinalIgnoreCase))
            {
                context.Succeed(requirement);
                return Task.CompletedTask;
            }

            // b) coincidencia por método (ej: "File.Get" => "Get")
            if (userPermissions.Contains(methodOnly, StringComparer.OrdinalIgnoreCase))
            {
                context.Succeed(requirement);
                return Task.CompletedTask;
            }

            // Calling Fail marks the requirement as failed, so other handlers succeeding for it
            // cannot grant access.
            context.Fail();
            return Task.CompletedTask;
        }
    }
}
