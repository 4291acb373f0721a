/*
 * Record carrying the permission name that a dotted policy must satisfy.
 */
using Microsoft.AspNetCore.Authorization;

namespace WelnoNix.Core.Security.Authorizations
{
    public sealed record PermissionRequirement(string Permission) : IAuthorizationRequirement;
}
