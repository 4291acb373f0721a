/*
 * Helpers shared by the security tests. They register JWT bearer authentication with one fixed
 * symmetric key, mint tokens signed with that same key, and start the Stubs.SecurityApi program on
 * a real loopback port so AccessMiddleware has an HTTP service to call.
 */
using Microsoft.AspNetCore.Authentication.JwtBearer;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting.Server;
using Microsoft.AspNetCore.Hosting.Server.Features;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.IdentityModel.JsonWebTokens;
using Microsoft.IdentityModel.Tokens;
using System.Security.Claims;
using System.Text;
using WelnoNix.Core.Security.Authorizations;

namespace WelnoNix.Core.Tests.Security;

/// <summary>JWT bearer sign-in and the permission policies, registered the way an app registers them.</summary>
public static class SecurityHost
{
    /// <summary>
    /// The same key validates incoming tokens and signs the tokens from WithToken, so any token
    /// made there is accepted.
    /// </summary>
    static readonly SymmetricSecurityKey Key = new(Encoding.UTF8.GetBytes("welnonix-tests-signing-key-0123456789abcdef"));

    public static void AddBearerAndPermissions(this IServiceCollection services)
    {
        services.AddHttpContextAccessor();
        services.AddAuthentication(JwtBearerDefaults.AuthenticationScheme).AddJwtBearer(o =>
        {
            // Turning off inbound claim mapping keeps short claim types such as "sub", "scope" and
            // "role" exactly as they were written.
            o.MapInboundClaims = false;
            // Issuer and audience are not checked, because WithToken sets neither.
            o.TokenValidationParameters = new() { ValidateIssuer = false, ValidateAudience = false, IssuerSigningKey = Key };
        });
        // "Bearer" is the only policy registered by name; permission names such as
        // "Inventory.List" are resolved by the dynamic provider registered next.
        services.AddAuthorization(o => o.AddPolicy("Bearer", p => p.RequireAuthenticatedUser()));
        services.AddSingleton<IAuthorizationPolicyProvider, DynamicAuthorizationPolicyProvider>();
        services.AddSingleton<IAuthorizationHandler, PermissionHandler>();
    }

    /// <summary>
    /// Sets the Authorization header on the client's defaults, so every later request from that
    /// client carries the token; the client is returned for chaining.
    /// </summary>
    public static HttpClient WithToken(this HttpClient client, params (string Type, string Value)[] claims)
    {
        var token = new JsonWebTokenHandler().CreateToken(new SecurityTokenDescriptor
        {
            Subject = new ClaimsIdentity(claims.Select(c => new Claim(c.Type, c.Value))),
            SigningCredentials = new SigningCredentials(Key, SecurityAlgorithms.HmacSha256),
        });
        client.DefaultRequestHeaders.Authorization = new("Bearer", token);
        return client;
    }

    /// <summary>Starts the security API stand-in on a free loopback port and gives its address.</summary>
    public static async Task<(WebApplication App, string Url)> StartSecurityApi(params string[] grants)
    {
        var root = AppContext.BaseDirectory;
        while (!File.Exists(Path.Combine(root, "WelnoNix.Core.slnx"))) root = Path.GetDirectoryName(root)!;
        var app = Stubs.SecurityApi.Program.Build(
            ["--contentRoot", Path.Combine(root, "stubs", "SecurityApi"), "--urls", "http://127.0.0.1:0", .. grants]);
        await app.StartAsync();
        // The actual address, with the chosen port, can only be read from the server after it has
        // started.
        return (app, app.Services.GetRequiredService<IServer>().Features.Get<IServerAddressesFeature>()!.Addresses.First());
    }
}
