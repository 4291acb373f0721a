/*
 * Reads the current request's user through IHttpContextAccessor. The claims "user_name", "role",
 * "tenant_id" and "channel" are read on each property access, while UserId is captured once at
 * construction from "user_id" and can be overwritten later. A missing context or claim yields an
 * empty string or empty array rather than null, and UserId falls back to UserNotLogged.
 */
using System.Security.Claims;
using WelnoNix.Core.Entities.Interfaces.CurrentUser;
using Microsoft.AspNetCore.Http;

namespace WelnoNix.Core.Contexts.Services
{
    public class CurrentUserService : ICurrentUserService
    {
        private readonly IHttpContextAccessor HttpContextAccessor;

        public CurrentUserService(IHttpContextAccessor httpContextAccessor)
        {
            HttpContextAccessor = httpContextAccessor;         
            // Evaluated once per instance. Since the default is registered as scoped, it reflects
            // the user present when the scope first resolves it, and with no HttpContext it gets
            // UserNotLogged.
            UserId = HttpContextAccessor.HttpContext?.User?.FindFirstValue("user_id") ?? UserNotLogged;
        }

        public string UserId { get; set; }

        public string UserNotLogged { get { return "d3c2dcbf-db9e-47cd-a7db-01bad29b5d42"; } }

        public string UserName
        {
            get { return HttpContextAccessor.HttpContext?.User?.FindFirstValue("user_name")?? string.Empty; }
        }

        public string[] Roles
        {
            get
            {
                return HttpContextAccessor
                    .HttpContext?.User
                    ?.FindAll("role")
                    ?.Select(c => c.Value)
                    ?.ToArray()
                    ?? Array.Empty<string>();
            }
        }

        public string TenantId
        {
            get { 
                return HttpContextAccessor.HttpContext?.User?.FindFirstValue("tenant_id") ?? string.Empty; 
            }
        }

        /// <summary>
        /// Replaces the captured id for the rest of this instance's life; later claim changes are
        /// not re-read.
        /// </summary>
        public void SetUserId(string newUserId) {
            UserId = newUserId;
        }

        public string Channel
        {
            get
            {
                return HttpContextAccessor.HttpContext?.User?.FindFirstValue("channel") ?? string.Empty;
            }
        }

        public string Token
        {
            get
            {
                // Only the first Authorization header value is used. For example, "bearer abc "
                // matches the prefix case-insensitively and returns "abc", while "abc " without
                // the prefix returns "abc" trimmed.
                var httpAuthorization = HttpContextAccessor.HttpContext?.Request?.Headers["Authorization"].FirstOrDefault();

                if (string.IsNullOrWhiteSpace(httpAuthorization))
                    return string.Empty;

                const string prefix = "Bearer ";
                return httpAuthorization.StartsWith(prefix, StringComparison.OrdinalIgnoreCase)
                    ? httpAuthorization[prefix.Length..].Trim()
                    : httpAuthorization.Trim();
            }
        }


    }
}
