/*
 * Supplies authorization policies on demand. Any policy name containing a dot becomes a new policy
 * holding a single PermissionRequirement, which PermissionHandler then evaluates. Every other
 * name, and the default and fallback policies, go to the standard ASP.NET Core provider built from
 * the configured AuthorizationOptions.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.Extensions.Options;
using System;
using System.Threading.Tasks;


namespace WelnoNix.Core.Security.Authorizations
{
    public sealed class DynamicAuthorizationPolicyProvider : IAuthorizationPolicyProvider
    {
        private readonly DefaultAuthorizationPolicyProvider _defaultAuthorizationPolicyProvider;

        public DynamicAuthorizationPolicyProvider(IOptions<AuthorizationOptions> authorizationOptions)
        {
            _defaultAuthorizationPolicyProvider = new DefaultAuthorizationPolicyProvider(authorizationOptions);
        }

        public Task<AuthorizationPolicy> GetDefaultPolicyAsync() => _defaultAuthorizationPolicyProvider.GetDefaultPolicyAsync();

        public Task<AuthorizationPolicy> GetFallbackPolicyAsync() => _defaultAuthorizationPolicyProvider.GetFallbackPolicyAsync();

        public Task<AuthorizationPolicy> GetPolicyAsync(string policyName)
        {
            // Example: "File.Get" yields a permission policy built on the spot, while "Bearer" has
            // no dot and so must be registered in AuthorizationOptions to be found.
            if (!string.IsNullOrWhiteSpace(policyName) && policyName.Contains('.'))
            {
                var policy = new AuthorizationPolicyBuilder()
                            .AddRequirements(new PermissionRequirement(policyName))
                            .Build();
                return Task.FromResult(policy);
            }
            return _defaultAuthorizationPolicyProvider.GetPolicyAsync(policyName);
        }
    }
}
