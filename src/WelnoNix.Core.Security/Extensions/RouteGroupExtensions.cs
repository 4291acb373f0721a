/*
 * Creates versioned minimal-API route groups. Every overload funnels into the ApiVersion one,
 * which builds the /api/v{major}/{tag} prefix, attaches a version set that reports supported
 * versions, tags the group with the tag, and optionally requires the "Bearer" authorization
 * policy.
 */
using Asp.Versioning;
using Asp.Versioning.Builder;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Routing;

namespace WelnoNix.Core.Security.Extensions;

public static class RouteGroupExtensions
{
    public static RouteGroupBuilder MapVersionedGroup(this IEndpointRouteBuilder endpoints, string tag, bool requireBearer = false)
    {
        // With no version given, the prefix becomes /api/v1/{tag}.
        var version = new ApiVersion(1, 0);
        return MapVersionedGroup(endpoints, tag, version, requireBearer);
    }

    public static RouteGroupBuilder MapVersionedGroup(this IEndpointRouteBuilder endpoints, string tag, string version, bool requireBearer = false)
    {
        // Only a whole number parses: "2" gives v2, while "v2" or "1.5" fall back to 1.
        if (!int.TryParse(version, out int ver))
            ver = 1;

        var apiVersion = new ApiVersion(ver, 0);
        return MapVersionedGroup(endpoints, tag, apiVersion, requireBearer);
    }

    public static RouteGroupBuilder MapVersionedGroup(this IEndpointRouteBuilder endpoints, string tag, ApiVersion version, bool requireBearer = false)
    {
        // Only the major version reaches the path, e.g. tag "users" with version 2.0 gives
        // /api/v2/users.
        var prefix = $"/api/v{version.MajorVersion}/{tag}";

        var apiVersionSet = endpoints.NewApiVersionSet()
            .HasApiVersion(version)
            .ReportApiVersions()
            .Build();

        var group = endpoints
            .MapGroup(prefix)
            .WithApiVersionSet(apiVersionSet)
            .WithTags(tag);

        if (requireBearer)
        {
            group.RequireAuthorization("Bearer");
        }

        return group;
    }
}
