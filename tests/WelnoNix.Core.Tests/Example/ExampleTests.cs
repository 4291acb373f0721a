using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Mvc.Testing;
using Npgsql;
using System.Net;
using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Text.Json;
using WelnoNix.Core.Tests.Data;
using WelnoNix.Core.Tests.Security;

namespace WelnoNix.Core.Tests.Example;

/// <summary>The example as it is joined, on a database of its own, with the security API stand-in started here.</summary>
public sealed class ExampleHost : IAsyncLifetime
{
    /// <summary>
    /// Only letters and digits after the prefix, so the name can be spliced straight into CREATE
    /// and DROP DATABASE, which take no parameters.
    /// </summary>
    readonly string database = "welnonix_example_" + Guid.NewGuid().ToString("N")[..12];
    WebApplication? securityApi;
    string securityApiUrl = "";
    public WebApplicationFactory<Program> Factory { get; private set; } = null!;

    public async Task InitializeAsync()
    {
        (securityApi, securityApiUrl) = await SecurityHost.StartSecurityApi();
        // The new database does not exist yet, so the command runs over a connection to the
        // existing welnonix_tests database.
        await using (var admin = new NpgsqlConnection(PostgresDatabase.ConnectionStringFor("welnonix_tests")))
        {
            await admin.OpenAsync();
            await new NpgsqlCommand($"CREATE DATABASE {database}", admin).ExecuteNonQueryAsync();
        }
        // The double underscore becomes ':' in configuration, giving ConnectionStrings:Shop and
        // ApiSubscription:UrlApiSecurity. Both are set before the factory is created.
        Environment.SetEnvironmentVariable("ConnectionStrings__Shop", PostgresDatabase.ConnectionStringFor(database));
        Environment.SetEnvironmentVariable("ApiSubscription__UrlApiSecurity", securityApiUrl);
        Factory = new WebApplicationFactory<Program>();
    }

    public async Task<HttpClient> Client(string user, string role, params string[] scopes)
    {
        using var signIn = new HttpClient { BaseAddress = new Uri(securityApiUrl) };
        var token = await (await signIn.PostAsJsonAsync("/token", new { UserId = user, Roles = new[] { role }, TenantId = "shop-1", Scopes = scopes })).Content.ReadAsStringAsync();
        // Each call makes a new HttpClient against the same in-memory server.
        var client = Factory.CreateClient();
        client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", token);
        return client;
    }

    public async Task DisposeAsync()
    {
        await Factory.DisposeAsync();
        await securityApi!.DisposeAsync();
        Environment.SetEnvironmentVariable("ConnectionStrings__Shop", null);
        Environment.SetEnvironmentVariable("ApiSubscription__UrlApiSecurity", null);
        NpgsqlConnection.ClearAllPools();
        await using var admin = new NpgsqlConnection(PostgresDatabase.ConnectionStringFor("welnonix_tests"));
        await admin.OpenAsync();
        await new NpgsqlCommand($"DROP DATABASE IF EXISTS {database} WITH (FORCE)", admin).ExecuteNonQueryAsync();
    }
}

[Collection("Settings")]
public class ExampleTests(ExampleHost host) : IClassFixture<ExampleHost>
{
    /// <summary>
    /// Every permission the products endpoints check, for callers that should pass scope checks.
    /// </summary>
    static readonly string[] All = ["Products.Create", "Products.List", "Products.Delete"];

    static async Task<JsonElement> Json(HttpResponseMessage response) => JsonDocument.Parse(await response.Content.ReadAsStringAsync()).RootElement;

    [Fact]
    public async Task A_permitted_user_creates_a_product_with_audit_fields_and_tenant()
    {
        var admin = await host.Client("ana", "admin", All);
        var created = await admin.PostAsJsonAsync("/Products/v1", new { Name = "Café", Price = 12.5m, Category = "Bebidas" });

        Assert.Equal(HttpStatusCode.Created, created.StatusCode);
        var product = await Json(created);
        // createdBy comes from the token's user id and tenantId from its TenantId, not from the
        // request body.
        Assert.Equal(("Café", "ana", "shop-1"), (product.GetProperty("name").GetString(), product.GetProperty("createdBy").GetString(), product.GetProperty("tenantId").GetString()));
        Assert.NotEqual(default, product.GetProperty("createdAt").GetDateTime());
    }

    [Fact]
    public async Task An_invalid_product_is_refused_with_its_failures_per_property()
    {
        // All three fields are invalid, so the problem lists Name, Price and Category, each with
        // its messages under InvalidParams.
        var response = await (await host.Client("ana", "admin", All)).PostAsJsonAsync("/Products/v1", new { Name = "", Price = 0m, Category = "" });

        Assert.Equal(HttpStatusCode.BadRequest, response.StatusCode);
        var invalid = (await Json(response)).GetProperty("InvalidParams");
        Assert.Equal(["Name", "Price", "Category"], invalid.EnumerateObject().Select(p => p.Name));
        Assert.Equal("Precio must be greater than 0.", invalid.GetProperty("Price")[0].GetString());

        // 31 characters is one over the 30 allowed; the message uses the display name "Categoría".
        var tooLong = await (await host.Client("ana", "admin", All)).PostAsJsonAsync("/Products/v1", new { Name = "Té", Price = 3m, Category = new string('B', 31) });
        Assert.Equal("Categoría must have at most 30 characters.", (await Json(tooLong)).GetProperty("InvalidParams").GetProperty("Category")[0].GetString());
    }

    [Fact]
    public async Task Callers_without_a_token_a_permission_or_a_granted_role_are_refused()
    {
        var product = new { Name = "Té", Price = 3m, Category = "Bebidas" };
        // No token gives 401, while a token holding only Products.List gives 403 on create.
        Assert.Equal(HttpStatusCode.Unauthorized, (await host.Factory.CreateClient().GetAsync("/Products/v1")).StatusCode);
        Assert.Equal(HttpStatusCode.Forbidden, (await (await host.Client("ana", "admin", "Products.List")).PostAsJsonAsync("/Products/v1", product)).StatusCode);

        // Role "seller" holds every scope yet is refused on POST with the "Acceso Denegado"
        // problem, though the GET just after succeeds.
        var refused = await (await host.Client("bob", "seller", All)).PostAsJsonAsync("/Products/v1", product);
        Assert.Equal(HttpStatusCode.Forbidden, refused.StatusCode);
        Assert.Equal("Acceso Denegado", (await Json(refused)).GetProperty("Title").GetString());
        Assert.Equal(HttpStatusCode.OK, (await (await host.Client("bob", "seller", All)).GetAsync("/Products/v1")).StatusCode);
    }

    [Fact]
    public async Task The_list_filters_sorts_and_pages_and_a_deleted_product_leaves_it()
    {
        var admin = await host.Client("ana", "admin", All);
        // Six "Granos" products; no other test uses that category, so the category filter isolates
        // them.
        foreach (var (name, price) in new[] { ("Arroz", 4m), ("Avena", 6m), ("Azúcar", 5m), ("Leche", 3m), ("Maíz", 2m), ("Trigo", 1m) })
            await admin.PostAsJsonAsync("/Products/v1", new { Name = name, Price = price, Category = "Granos" });
        // Page size 5, price descending, category == "Granos". Prices 6, 5, 4, 3, 2 fill page 1
        // (Avena to Maíz), and Trigo at 1 is alone on page 2. That gives cant 6 and totalPages 2.
        var query = "&RecordsPerPage=5&Sort=" + Uri.EscapeDataString("[{\"Property\":\"Price\",\"Descending\":true}]")
            + "&Filter=" + Uri.EscapeDataString("[{\"Property\":\"Category\",\"Operator\":\"==\",\"Value\":\"Granos\"}]");
        async Task<JsonElement> Page(int page) => await Json(await admin.GetAsync($"/Products/v1?Page={page}" + query));
        string[] Names(JsonElement page) => page.GetProperty("records").EnumerateArray().Select(r => r.GetProperty("name").GetString()!).ToArray();

        var first = await Page(1);
        Assert.Equal((6, 2), (first.GetProperty("cant").GetInt32(), first.GetProperty("totalPages").GetInt32()));
        Assert.Equal(["Avena", "Azúcar", "Arroz", "Leche", "Maíz"], Names(first));
        Assert.Equal(["Trigo"], Names(await Page(2)));

        // "Av" matches only Avena among the products the class creates.
        var searched = await Json(await admin.GetAsync("/Products/v1?SearchTerm=Av&RecordsPerPage=5"));
        var avena = Assert.Single(searched.GetProperty("records").EnumerateArray());
        Assert.Equal(HttpStatusCode.NoContent, (await admin.DeleteAsync("/Products/v1/" + avena.GetProperty("id").GetString())).StatusCode);

        // With Avena gone, every item moves up one, so Trigo now fits on page 1.
        Assert.Equal(["Azúcar", "Arroz", "Leche", "Maíz", "Trigo"], Names(await Page(1)));
        // Deleting the same id again finds nothing and gives 404.
        Assert.Equal(HttpStatusCode.NotFound, (await admin.DeleteAsync("/Products/v1/" + avena.GetProperty("id").GetString())).StatusCode);
    }

    [Fact]
    public async Task Status_health_documents_and_the_ui_page_answer()
    {
        var client = host.Factory.CreateClient();
        var status = await Json(await client.GetAsync("/Status/v1"));
        // The commit hash comes back masked after its first four characters.
        Assert.Equal(("1.0.0", "a1b2******"), (status.GetProperty("version").GetString(), status.GetProperty("hashCommit").GetString()));
        Assert.Equal("Healthy", await client.GetStringAsync("/health"));

        // Both the Swagger document and the built-in OpenAPI document are served; the second must
        // declare a "bearer" security scheme.
        var swagger = await Json(await client.GetAsync("/Example/v1/swagger.json"));
        Assert.True(swagger.GetProperty("paths").TryGetProperty("/Products/v1", out _));
        var openApi = await Json(await client.GetAsync("/openapi/v1.json"));
        Assert.True(openApi.GetProperty("components").GetProperty("securitySchemes").TryGetProperty("bearer", out _));

        var page = await client.GetStringAsync("/");
        Assert.Contains("<h1>Productos</h1>", page);
        Assert.Contains("table table-compact", page);
        // Upper-cased before matching, so the test does not depend on how the column heading is
        // cased.
        Assert.Contains("NOMBRE", page.ToUpperInvariant());
    }
}
