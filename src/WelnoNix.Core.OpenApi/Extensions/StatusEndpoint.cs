/*
 * Maps a versioned GET endpoint that reports the running application's version, service name,
 * timestamp and a masked commit hash, with the route, version set and security settings supplied
 * by BaseEndpointStatic.ConfigureEndpoint.
 */
using System.Text.Json;
using Asp.Versioning.Builder;
using WelnoNix.Core.OpenApi.ValueObject.Settings;
using WelnoNix.Core.Security.Attributes;
using WelnoNix.Core.Security.Bases;
using WelnoNix.Core.Security.Extensions;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Routing;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Swashbuckle.AspNetCore.Annotations;

namespace WelnoNix.Core.OpenApi.Extensions;
/// <summary>
/// Represents the status endpoint
/// </summary>
public static class StatusEndpoint
{
    /// <summary>
    /// Use status endpoint
    /// </summary>
    /// <param name="app"><see cref="IEndpointRouteBuilder"/></param>
    /// <returns><see cref="IEndpointRouteBuilder"/></returns>
    public static IEndpointRouteBuilder UseStatusEndpoint(this IEndpointRouteBuilder app)
    {
        (ApiVersionSet versionSet, string route, SecurityAttribute security) = BaseEndpointStatic.ConfigureEndpoint(app, "Status", Guid.NewGuid().ToString(), "Status", "Status", 1.0, "Endpoint to validate the status of the API");
        app.MapGet(route ?? "", IResult ([FromServices] ApplicationVersion version) =>
        {
            // Answers 204 No Content when no ApplicationVersion is resolved or its Version is
            // empty.
            if(version == null || string.IsNullOrEmpty(version.Version)) return Results.NoContent();
            // Keeps the first four characters and masks the rest: "a1b2c3d4" becomes "a1b2****",
            // and a null commit or one shorter than four characters becomes "****".
            string hashCommit = version.Commit?.Length >= 4 ? version.Commit[..4] + new string('*', version.Commit.Length - 4) : "****";
            // Serialized as an anonymous object with the properties version, service, hashCommit
            // and dateTime.
            return Results.Json(new
            {
                version = version.Version,  
                service = version.Service,
                hashCommit,
                dateTime = version.Timestamp
            });
        }).Produces<ApplicationVersion>().WithSecurityOperation(security, versionSet, versionSet.Name ?? "", new SwaggerOperationAttribute("Status", "Status"));

        return app;

    }
}
