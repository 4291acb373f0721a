/*
 * Security tests that host an app on TestServer with API versioning, bearer authentication and
 * permission policies. When a security API address is given, Start also adds the global exception
 * handler, the current user service, the subscription and AccessMiddleware, which asks that API
 * whether a request is allowed. Two endpoint classes map secured groups through ConfigureEndpoint
 * and WithSecurityOperation. The tests check the routing and authorization metadata, policy
 * outcomes, the access catalogue and its ids, and grants that apply only after NotifyAccess. The
 * last test checks that each access check closes its connection to the security API.
 */
using Asp.Versioning;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Http.Metadata;
using System.Net.Http.Json;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Routing;
using Microsoft.AspNetCore.TestHost;
using Microsoft.Extensions.DependencyInjection;
using Swashbuckle.AspNetCore.Annotations;
using System.Net;
using System.Net.NetworkInformation;
using System.Text.Json;
using WelnoNix.Core.Contexts;
using WelnoNix.Core.GlobalExceptions;
using WelnoNix.Core.GlobalExceptions.Interfaces.Exceptions;
using WelnoNix.Core.Security.Attributes;
using WelnoNix.Core.Security.Bases;
using WelnoNix.Core.Security.Extensions;
using WelnoNix.Core.Security.Middleware;
using WelnoNix.Core.Security.Models;
using WelnoNix.Core.Security.Services;
using WelnoNix.Core.Security.Utilities;

namespace WelnoNix.Core.Tests.Security;

public record Item(string Name);

public static class InventoryEndpoint
{
    public static void Map(IEndpointRouteBuilder app)
    {
        // Per the metadata test, the returned route is "/Inventory/v{version:apiVersion}", and the
        // parent carries the display name "Inventario".
        var (versionSet, route, parent) = app.ConfigureEndpoint(typeof(InventoryEndpoint), "ms-inventory", "Inventario", "Inventory", 1.0, "Inventario");
        var group = app.MapGroup(route);
        // The listed policy becomes a second authorize entry after "Bearer".
        group.MapGet("/items", () => new[] { new Item("pen") })
            .WithSecurityOperation(parent, versionSet, "ListItems", new SwaggerOperationAttribute("Listar", "Lista los items"),
                isAllowAnonymous: false, policies: ["Inventory.List"]);
        // With no policies, this operation still needs a token and is still listed in the access
        // catalogue.
        group.MapDelete("/items/{name}", (string name) => Results.NoContent())
            .WithSecurityOperation(parent, versionSet, "DeleteItem", new SwaggerOperationAttribute("Borrar", "Borra un item"), isAllowAnonymous: false);
        // Produces adds "Inventory.Create" as a policy but no SecurityAttribute, so this endpoint
        // stays out of the catalogue and the middleware answers it with 400.
        group.MapPost("/items", (Item item) => item).Produces<Item>("Inventory.Create", "CreateItem", apiVersion: versionSet);
        // isAllowAnonymous is left at its default here, and the endpoint ends up with
        // allow-anonymous metadata, so it works without a token.
        group.MapGet("/open", () => "open").WithSecurityOperation(parent, versionSet, "Open", new SwaggerOperationAttribute("Abierto", "Sin seguridad"));
        // Maps /api/v1/status/ping, tagged "status", which needs an authenticated user but no
        // permission.
        app.MapVersionedGroup("status", requireBearer: true).MapGet("/ping", () => "pong");
    }
}

public static class GadgetsEndpoint
{
    public static void Map(IEndpointRouteBuilder app)
    {
        var (versionSet, route, parent) = app.ConfigureEndpoint(typeof(GadgetsEndpoint), "ms-gadgets", "Gadgets", "Gadgets", 1.0, "Gadgets");
        // GetAll is passed as a method group rather than a lambda; the test checks that such
        // endpoints still reach the catalogue. The empty route makes the group path itself the
        // endpoint.
        app.MapGroup(route).MapGet("", GetAll)
            .WithSecurityOperation(parent, versionSet, "ListGadgets", new SwaggerOperationAttribute("Listar", "Lista los gadgets"),
                isAllowAnonymous: false, policies: ["Gadgets.List"]);
    }

    static Item[] GetAll() => [new("gizmo")];
}

public class SecurityTests
{
    /// <summary>
    /// Authentication runs before authorization, and AccessMiddleware comes after both so it sees
    /// the validated user. The app itself is passed to AccessMiddleware's constructor. /permission
    /// exists in every host and needs only the Inventory.List policy.
    /// </summary>
    static async Task<WebApplication> Start(string? securityApiUrl = null, Action<IEndpointRouteBuilder>? map = null)
    {
        var builder = WebApplication.CreateBuilder();
        builder.WebHost.UseTestServer();
        builder.Services.AddApiVersioning();
        builder.Services.AddBearerAndPermissions();
        if (securityApiUrl != null)
            builder.Services.AddGlobalExceptionHandler().AddCurrentUserService().AddSingleton(new ApiSubscription { UrlApiSecurity = securityApiUrl });
        var app = builder.Build();
        if (securityApiUrl != null)
            app.UseGlobalExceptionHandler(true, app.Services.GetRequiredService<IWebExceptionHandler>());
        app.UseAuthentication();
        app.UseAuthorization();
        if (securityApiUrl != null)
            app.UseMiddleware<AccessMiddleware>(app);
        (map ?? InventoryEndpoint.Map)(app);
        app.MapGet("/permission", () => "ok").RequireAuthorization("Inventory.List");
        await app.StartAsync();
        return app;
    }

    [Fact]
    public async Task Permission_policies_admit_the_permission_or_its_action_and_refuse_others()
    {
        await using var app = await Start();
        // Each call uses a new client, because WithToken changes the client's default headers.
        async Task<HttpStatusCode> Get(params (string, string)[] claims)
        {
            var client = app.GetTestClient();
            if (claims.Length > 0) client.WithToken(claims);
            return (await client.GetAsync("/permission")).StatusCode;
        }

        // The exact permission passes, and so does a JSON array scope that holds the bare action
        // "List". A different permission gets 403, and no token at all gets 401.
        Assert.Equal(HttpStatusCode.OK, await Get(("sub", "u"), ("scope", "Inventory.List")));
        Assert.Equal(HttpStatusCode.OK, await Get(("sub", "u"), ("scope", "[\"Other.Read\",\"List\"]")));
        Assert.Equal(HttpStatusCode.Forbidden, await Get(("sub", "u"), ("scope", "Inventory.Delete")));
        Assert.Equal(HttpStatusCode.Unauthorized, await Get());
        // The status group needs only a valid token, and here no scope claim is present.
        Assert.Equal(HttpStatusCode.OK, (await app.GetTestClient().WithToken(("sub", "u")).GetAsync("/api/v1/status/ping?api-version=1.0")).StatusCode);
        Assert.Equal(HttpStatusCode.Unauthorized, (await app.GetTestClient().GetAsync("/api/v1/status/ping?api-version=1.0")).StatusCode);
    }

    [Fact]
    public async Task Endpoints_carry_route_version_policies_responses_and_security_metadata()
    {
        await using var app = await Start();
        var endpoints = app.Services.GetRequiredService<EndpointDataSource>().Endpoints.OfType<RouteEndpoint>().ToList();
        // The list endpoint is found through the name on its SecurityAttribute.
        var list = endpoints.Single(e => e.Metadata.GetMetadata<SecurityAttribute>()?.Name == "ListItems");

        Assert.Equal("/Inventory/v{version:apiVersion}/items", list.RoutePattern.RawText);
        Assert.Equal(["Bearer", "Inventory.List"], list.Metadata.GetOrderedMetadata<AuthorizeAttribute>().Select(a => a.Policy));
        // 401, 403 and 500 responses are added automatically; they are sorted before comparing
        // because their metadata order is not fixed.
        Assert.Equal([401, 403, 500], list.Metadata.GetOrderedMetadata<ProducesResponseTypeAttribute>().Select(p => p.StatusCode).Order());
        var security = list.Metadata.GetMetadata<SecurityAttribute>()!;
        Assert.Equal(("Inventario", "Inventory", "ms-inventory", 1.0), (security.ParentEndpoint.Name, security.AreaName, security.MicroserviceId, security.Version));
        // The explicit mapping declares exactly one version, 1.0.
        Assert.Equal(new ApiVersion(1.0), list.Metadata.GetMetadata<ApiVersionMetadata>()!.Map(ApiVersionMapping.Explicit).DeclaredApiVersions.Single());

        var create = endpoints.Single(e => e.Metadata.GetMetadata<IEndpointNameMetadata>()?.EndpointName == "CreateItem");
        Assert.Equal(["Bearer", "Inventory.Create"], create.Metadata.GetOrderedMetadata<AuthorizeAttribute>().Select(a => a.Policy));
        Assert.Contains(create.Metadata.GetOrderedMetadata<IProducesResponseTypeMetadata>(), p => p.Type == typeof(Item) && p.StatusCode == 200);
        Assert.Null(create.Metadata.GetMetadata<SecurityAttribute>());
        Assert.NotNull(endpoints.Single(e => e.RoutePattern.RawText == "/Inventory/v{version:apiVersion}/open").Metadata.GetMetadata<IAllowAnonymous>());

        var ping = endpoints.Single(e => e.RoutePattern.RawText == "/api/v1/status/ping");
        Assert.Contains(ping.Metadata.GetOrderedMetadata<ITagsMetadata>(), t => t.Tags.Contains("status"));
    }

    [Fact]
    public void A_secured_operation_needs_a_name_and_a_description()
    {
        var builder = WebApplication.CreateBuilder();
        builder.Services.AddApiVersioning();
        var app = builder.Build();
        var (versionSet, _, parent) = app.ConfigureEndpoint(typeof(InventoryEndpoint), "ms-inventory", "Inventario", "Inventory", 1.0, "Inventario");

        // A name that is only whitespace throws ArgumentException, and an attribute with a summary
        // but no description throws ArgumentNullException.
        Assert.Throws<ArgumentException>(() => app.MapGet("/a", () => "a").WithSecurityOperation(parent, versionSet, " ", new SwaggerOperationAttribute("A", "Uno")));
        Assert.Throws<ArgumentNullException>(() => app.MapGet("/b", () => "b").WithSecurityOperation(parent, versionSet, "B", new SwaggerOperationAttribute("B")));
    }

    [Fact]
    public async Task The_access_catalogue_lists_accesses_and_sub_accesses_with_stable_ids()
    {
        // Two separately started hosts are used to show that the generated ids are the same across
        // instances.
        await using var first = await Start();
        await using var second = await Start();
        var management = new AccessByEndpointManagement(first, new ApiSubscription());

        // One access per endpoint class, with one sub-access per secured operation, including the
        // anonymous /open. Each name is the method, a slash, then the route with the version
        // filled in, which gives the double slash.
        var access = Assert.Single(management.GetAccessInformation());
        Assert.Equal(("InventoryEndpoint", "Inventario", 1.0), (access.Name, access.DisplayName, access.Version));
        Assert.Equal(["GET//Inventory/v1/items", "DELETE//Inventory/v1/items/{name}", "GET//Inventory/v1/open"], access.SubAccesses.Select(s => s.EndpointsName));
        // The access id is the MD5 helper applied to the parent access, "1" and the class name.
        Assert.Equal(Calculate.Md5Hash(access.ParentAccess, "1", "InventoryEndpoint"), access.Id);
        Assert.All(access.SubAccesses, s => Assert.Equal(access.Id, s.AccessId));

        var again = new AccessByEndpointManagement(second, new ApiSubscription()).GetAccessInformation().Single();
        Assert.Equal(access.SubAccesses.Select(s => s.Id), again.SubAccesses.Select(s => s.Id));
        // Filtering by a sub-access name keeps only that sub-access, and an unknown access name
        // returns nothing.
        Assert.Equal(["DeleteItem"], management.GetAccessInformation(null, "DeleteItem").Single().SubAccesses.Select(s => s.Name));
        Assert.Empty(management.GetAccessInformation("OtherEndpoint"));
    }

    [Fact]
    public async Task The_access_middleware_asks_the_security_api_for_each_secured_request()
    {
        // The configuration grants the clerk role the ListItems sub-access on the security API.
        var (securityApi, url) = await SecurityHost.StartSecurityApi("--Grants:clerk:0=ListItems");
        await using var stopSecurityApi = securityApi;
        await using var app = await Start(url);
        var management = new AccessByEndpointManagement(app, app.Services.GetRequiredService<ApiSubscription>());

        var clerk = app.GetTestClient().WithToken(("user_id", "u1"), ("role", "clerk"), ("scope", "Inventory.List"));
        // Even with the right scope, the request is refused before the catalogue has been sent to
        // the security API.
        Assert.Equal(HttpStatusCode.Forbidden, (await clerk.GetAsync("/Inventory/v1/items")).StatusCode);

        // Sends the catalogue to the security API, after which the clerk's grant applies.
        await management.NotifyAccess(management.GetAccessInformation());

        Assert.Equal(HttpStatusCode.OK, (await clerk.GetAsync("/Inventory/v1/items")).StatusCode);
        Assert.Equal(HttpStatusCode.OK, (await app.GetTestClient().GetAsync("/Inventory/v1/open")).StatusCode);
        var denied = await clerk.DeleteAsync("/Inventory/v1/items/pen");
        Assert.Equal(HttpStatusCode.Forbidden, denied.StatusCode);
        // Deleting was not granted to the clerk, and the 403 body names the refused sub-access.
        Assert.Contains("Sub Access Id:", await denied.Content.ReadAsStringAsync());
        var guest = app.GetTestClient().WithToken(("user_id", "u2"), ("role", "guest"), ("scope", "Inventory.List"));
        // The guest role has no grant, so the same scope is not enough.
        Assert.Equal(HttpStatusCode.Forbidden, (await guest.GetAsync("/Inventory/v1/items")).StatusCode);

        var unconfigured = await app.GetTestClient().WithToken(("user_id", "u1"), ("scope", "Inventory.Create")).PostAsJsonAsync("/Inventory/v1/items", new Item("x"));
        // Create is not in the catalogue, so the answer is 400 with an "Access" entry under
        // InvalidParams.
        Assert.Equal(HttpStatusCode.BadRequest, unconfigured.StatusCode);
        Assert.True(JsonDocument.Parse(await unconfigured.Content.ReadAsStringAsync()).RootElement.GetProperty("InvalidParams").TryGetProperty("Access", out _));
    }

    [Fact]
    public async Task Endpoints_mapped_with_method_groups_reach_the_catalogue_and_are_granted()
    {
        var (securityApi, url) = await SecurityHost.StartSecurityApi("--Grants:clerk:0=ListGadgets");
        await using var stopSecurityApi = securityApi;
        await using var app = await Start(url, GadgetsEndpoint.Map);
        var management = new AccessByEndpointManagement(app, app.Services.GetRequiredService<ApiSubscription>());

        // The catalogue has exactly one access, for the gadgets class.
        Assert.Equal(["GadgetsEndpoint"], management.GetAccessInformation().Select(a => a.Name));
        await management.NotifyAccess(management.GetAccessInformation());

        var clerk = app.GetTestClient().WithToken(("user_id", "u1"), ("role", "clerk"), ("scope", "Gadgets.List"));
        Assert.Equal(HttpStatusCode.OK, (await clerk.GetAsync("/Gadgets/v1")).StatusCode);
    }

    [Fact]
    public async Task Access_checks_close_their_hub_connections()
    {
        var (securityApi, url) = await SecurityHost.StartSecurityApi("--Grants:clerk:0=ListItems");
        await using var stopSecurityApi = securityApi;
        await using var app = await Start(url);
        var management = new AccessByEndpointManagement(app, app.Services.GetRequiredService<ApiSubscription>());
        await management.NotifyAccess(management.GetAccessInformation());

        var clerk = app.GetTestClient().WithToken(("user_id", "u1"), ("role", "clerk"), ("scope", "Inventory.List"));
        // Runs three access checks, each going through the security API.
        for (var i = 0; i < 3; i++)
            Assert.Equal(HttpStatusCode.OK, (await clerk.GetAsync("/Inventory/v1/items")).StatusCode);

        var port = new Uri(url).Port;
        int Open() => IPGlobalProperties.GetIPGlobalProperties().GetActiveTcpConnections()
            .Count(c => c.RemoteEndPoint.Port == port && c.State == TcpState.Established);
        // Polls up to 50 times, 100 ms apart (5 s in total), until no established TCP connection
        // to the security API's port remains.
        for (var waited = 0; Open() > 0 && waited < 50; waited++)
            await Task.Delay(100);
        Assert.Equal(0, Open());
    }
}
