/*
 * Integration tests that start in-memory web hosts on TestServer and check what the OpenApi
 * extensions serve. They cover Swagger and OpenAPI documents, the Swagger and Scalar UIs, health
 * and status endpoints, security headers, reflective endpoint registration and MVC model
 * validation. Every host goes through Start, which fixes the order: pick the environment, register
 * services, build, add middleware and endpoints, then start. StartDocumented wraps the documented
 * setup most tests share. Some tests call Swagger filters and helpers directly on hand-built
 * OpenApi objects with null contexts. WebApplicationSecretsHelperTests reads environment-prefixed
 * configuration sections and resets the helper's static flags through reflection when it finishes.
 */
using Asp.Versioning;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Abstractions;
using Microsoft.AspNetCore.Mvc.ApiExplorer;
using Microsoft.AspNetCore.Routing;
using Microsoft.AspNetCore.TestHost;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.OpenApi;
using System.ComponentModel.DataAnnotations;
using System.Net;
using System.Net.Http.Json;
using System.Text.Json;
using WelnoNix.Core.OpenApi.Authentications.Enums;
using WelnoNix.Core.OpenApi.Extensions;
using WelnoNix.Core.OpenApi.Filters;
using WelnoNix.Core.OpenApi.Middlewares;
using WelnoNix.Core.OpenApi.ValueObject.Options;
using WelnoNix.Core.OpenApi.ValueObject.Settings;

namespace WelnoNix.Core.Tests.OpenApi;

/// <summary>
/// UseRegisterEndpoints picks this method up when it scans the test assembly, because it is a
/// static method that takes the route builder and the ApplicationSetting; the registration test
/// expects /probe to answer with the setting's Id.
/// </summary>
public static class ProbeEndpoints
{
    public static IEndpointRouteBuilder MapProbe(IEndpointRouteBuilder app, ApplicationSetting setting)
    {
        // An unset Id stops registration here with an exception, which the registration test's
        // second startup, using a fresh ApplicationSetting, expects.
        ArgumentException.ThrowIfNullOrEmpty(setting.Id);
        // The lambda captures the setting, so the response body is its Id, for example "ms-42".
        app.MapGet("/probe", () => setting.Id);
        return app;
    }
}

/// <summary>
/// The Required attribute on Name makes an empty body fail validation, so the MVC test gets a 400
/// whose JSON has a "Name" key.
/// </summary>
public class ProbeModel
{
    [Required] public string? Name { get; set; }
}

/// <summary>
/// AddApplicationPart finds this controller; it echoes the model and answers 200 only when the
/// global filters let the request through.
/// </summary>
public class ProbeController : ControllerBase
{
    [HttpPost("/mvc/probe")]
    public IActionResult Post([FromBody] ProbeModel model) => Ok(model);
}

public class OpenApiTests
{
    /// <summary>
    /// Shared document options. The assertions expect this title, version, description and contact
    /// name and email to reach the info block of both documents. RoutePrefix "swagger" puts the UI
    /// at /swagger/index.html.
    /// </summary>
    static void Document(SwaggerDocOptions d)
    {
        d.Title = "Shop API";
        d.Version = "1.0";
        d.Description = "Tienda";
        d.UseSwaggerUI = true;
        d.Contact = new() { Name = "Equipo", Email = "equipo@example.com", Url = new Uri("https://example.com/equipo") };
        d.Configuration = new() { DocumentTitle = "Shop", RoutePrefix = "swagger", VirtualPath = "", RelativePath = "" };
    }

    /// <summary>
    /// UseTestServer must run before Build so the in-memory server replaces Kestrel. Services are
    /// fixed once Build runs, so configure comes first and use runs on the built app before
    /// StartAsync. The caller owns the returned app and disposes it with await using.
    /// </summary>
    static async Task<(WebApplication App, HttpClient Client)> Start(string environment, Action<WebApplicationBuilder> configure, Action<WebApplication> use)
    {
        var builder = WebApplication.CreateBuilder(new WebApplicationOptions { EnvironmentName = environment });
        builder.WebHost.UseTestServer();
        configure(builder);
        var app = builder.Build();
        use(app);
        await app.StartAsync();
        return (app, app.GetTestClient());
    }

    /// <summary>
    /// Every documented host runs as Development. SwaggerDocOptions is read back from the
    /// container, where AddOpenApiConfigurations registered it, and is then passed to the Scalar
    /// setup.
    /// </summary>
    static Task<(WebApplication App, HttpClient Client)> StartDocumented(AuthenticationSchemeType scheme, Action<ApplicationVersion> version) => Start("Development",
        builder =>
        {
            // The third callback of AddOpenApiConfigurations is left empty here.
            builder.AddOpenApiConfigurations(Document, version, _ => { });
            builder.Services.AddAuthenticationUi(scheme);
        },
        app => app.UseScalarConfiguration(app.Services.GetRequiredService<SwaggerDocOptions>()));

    [Fact]
    public async Task Hosting_defaults_serve_documents_ui_health_and_status()
    {
        // These version values are what the /Status/v1 endpoint reports later in this test.
        var (app, client) = await StartDocumented(AuthenticationSchemeType.Bearer, v =>
        {
            v.Version = "1.2.3"; v.Service = "shop"; v.Commit = "abcdef123"; v.Timestamp = new DateTime(2026, 1, 2);
        });
        await using var running = app;

        // The Swashbuckle document for v1 lives under the Shop path, and its info block must carry
        // the values set in Document.
        var swagger = JsonDocument.Parse(await client.GetStringAsync("/Shop/v1/swagger.json")).RootElement;
        var info = swagger.GetProperty("info");
        Assert.Equal(("Shop API", "1.0", "Tienda", "Equipo", "equipo@example.com"), (info.GetProperty("title").GetString(), info.GetProperty("version").GetString(),
            info.GetProperty("description").GetString(), info.GetProperty("contact").GetProperty("name").GetString(), info.GetProperty("contact").GetProperty("email").GetString()));
        // The status endpoint is described in the Swashbuckle document as well as in the built-in
        // one checked below.
        Assert.True(swagger.GetProperty("paths").TryGetProperty("/Status/v1", out _));
        Assert.Contains("swagger-ui", await client.GetStringAsync("/swagger/index.html"));

        var openApi = JsonDocument.Parse(await client.GetStringAsync("/openapi/v1.json")).RootElement;
        Assert.True(openApi.GetProperty("paths").TryGetProperty("/Status/v1", out _));
        Assert.Equal(HttpStatusCode.OK, (await client.GetAsync("/scalar/")).StatusCode);
        // Both the health and the liveness endpoints answer with the plain text "Healthy".
        Assert.Equal("Healthy", await client.GetStringAsync("/health"));
        Assert.Equal("Healthy", await client.GetStringAsync("/alive"));

        var status = JsonDocument.Parse(await client.GetStringAsync("/Status/v1")).RootElement;
        // The commit hash is not returned as given: "abcdef123" comes back as its first four
        // characters followed by five asterisks, "abcd*****".
        Assert.Equal(("1.2.3", "shop", "abcd*****"), (status.GetProperty("version").GetString(), status.GetProperty("service").GetString(), status.GetProperty("hashCommit").GetString()));
        Assert.Equal(new DateTime(2026, 1, 2), status.GetProperty("dateTime").GetDateTime());
    }

    [Fact]
    public async Task Each_version_has_its_own_document_and_scalar_finds_it_without_a_route_prefix()
    {
        // RoutePrefix is set to null here to check that Scalar still finds the version documents
        // without it.
        var (app, client) = await Start("Development",
            builder => builder.AddOpenApiConfigurations(d => { Document(d); d.Configuration.RoutePrefix = null!; }, _ => { }, _ => { }),
            app =>
            {
                // The only endpoint declares version 2.0, which produces a v2 document whose info
                // version is "2.0", even though Document sets "1.0".
                app.MapGet("/items/v{version:apiVersion}", () => "x").WithApiVersionSet(app.NewApiVersionSet().HasApiVersion(new ApiVersion(2, 0)).Build());
                app.UseScalarConfiguration(app.Services.GetRequiredService<SwaggerDocOptions>());
            });
        await using var running = app;

        var v2 = JsonDocument.Parse(await client.GetStringAsync("/Shop/v2/swagger.json")).RootElement;
        Assert.Equal("2.0", v2.GetProperty("info").GetProperty("version").GetString());
        // The Scalar page must reference the v2 document by its path.
        Assert.Contains("Shop/v2/swagger.json", await client.GetStringAsync("/scalar/"));
    }

    [Fact]
    public async Task Status_without_a_version_has_no_content()
    {
        // The version callback leaves ApplicationVersion untouched, so the status endpoint has
        // nothing to report and answers 204.
        var (app, client) = await StartDocumented(AuthenticationSchemeType.Bearer, _ => { });
        await using var running = app;
        Assert.Equal(HttpStatusCode.NoContent, (await client.GetAsync("/Status/v1")).StatusCode);
    }

    /// <summary>
    /// Each case gives the scheme, the key it is stored under in components.securitySchemes, and
    /// its OpenAPI type: bearer and basic are "http" schemes, while ApiKey is "apiKey".
    /// </summary>
    [Theory]
    [InlineData(AuthenticationSchemeType.Bearer, "bearer", "http")]
    [InlineData(AuthenticationSchemeType.ApiKey, "ApiKey", "apiKey")]
    [InlineData(AuthenticationSchemeType.Basic, "basic", "http")]
    public async Task The_authentication_scheme_is_in_both_documents(AuthenticationSchemeType scheme, string id, string type)
    {
        var (app, client) = await StartDocumented(scheme, _ => { });
        await using var running = app;

        // The scheme must appear in the Swashbuckle document and in the built-in OpenAPI document,
        // both as a component and as a top-level security requirement.
        foreach (var url in new[] { "/Shop/v1/swagger.json", "/openapi/v1.json" })
        {
            var document = JsonDocument.Parse(await client.GetStringAsync(url)).RootElement;
            Assert.Equal(type, document.GetProperty("components").GetProperty("securitySchemes").GetProperty(id).GetProperty("type").GetString());
            Assert.Contains(document.GetProperty("security").EnumerateArray(), requirement => requirement.TryGetProperty(id, out _));
        }
    }

    [Fact]
    public async Task Security_headers_are_sent_and_hsts_and_xss_where_they_belong()
    {
        // Only the security headers middleware and one endpoint are added, so every header comes
        // from UseSecurityHeadersConfigure.
        static Task<(WebApplication, HttpClient)> StartIn(string environment) => Start(environment, _ => { },
            app => { app.UseSecurityHeadersConfigure(); app.MapGet("/", () => "ok"); });

        var (development, http) = await StartIn("Development");
        await using var running = development;
        // The default test client uses plain http, so this is the non-HTTPS case.
        var plain = await http.GetAsync("/");
        foreach (var header in new[] { "X-Content-Type-Options", "Referrer-Policy", "X-Frame-Options", "Content-Security-Policy", "Permissions-Policy" })
            Assert.True(plain.Headers.Contains(header), header);
        Assert.False(plain.Headers.Contains("X-Powered-By"));
        // In Development over http, neither HSTS nor X-XSS-Protection is sent.
        Assert.False(plain.Headers.Contains("Strict-Transport-Security"));
        Assert.False(plain.Headers.Contains("X-XSS-Protection"));

        // A second client on the same app with an https base address makes the request count as
        // HTTPS, and only then is HSTS added.
        var https = development.GetTestClient();
        https.BaseAddress = new Uri("https://localhost");
        Assert.True((await https.GetAsync("/")).Headers.Contains("Strict-Transport-Security"));

        var (production, prodClient) = await StartIn("Production");
        await using var runningProduction = production;
        // Under Production the X-XSS-Protection header is present, which Development does not
        // send.
        Assert.True((await prodClient.GetAsync("/")).Headers.Contains("X-XSS-Protection"));
    }

    [Fact]
    public async Task Endpoint_mapping_methods_are_found_and_invoked_with_the_setting()
    {
        // Scanning the test assembly finds ProbeEndpoints.MapProbe and calls it with this setting.
        var (app, client) = await Start("Development", _ => { },
            app => app.UseRegisterEndpoints(new ApplicationSetting { Id = "ms-42" }, [typeof(OpenApiTests).Assembly]));
        await using var running = app;
        Assert.Equal("ms-42", await client.GetStringAsync("/probe"));
        // Registration with a setting whose Id is not set must make startup fail.
        await Assert.ThrowsAnyAsync<Exception>(() => Start("Development", _ => { }, app => app.UseRegisterEndpoints(new ApplicationSetting(), [typeof(OpenApiTests).Assembly])));
    }

    [Fact]
    public async Task Invalid_mvc_models_are_refused_with_their_model_state()
    {
        var (app, client) = await Start("Development", builder =>
        {
            // AddGlobalFilters is registered with MVC core, and the test assembly is added as an
            // application part so ProbeController is discovered.
            builder.Services.AddGlobalFilters().AddMvcCore().AddApplicationPart(typeof(OpenApiTests).Assembly);
        }, app => app.MapControllers());
        await using var running = app;

        var invalid = await client.PostAsJsonAsync("/mvc/probe", new ProbeModel());
        Assert.Equal(HttpStatusCode.BadRequest, invalid.StatusCode);
        // The 400 body is the model state keyed by property name, so a missing Name shows up as a
        // "Name" property.
        Assert.True(JsonDocument.Parse(await invalid.Content.ReadAsStringAsync()).RootElement.TryGetProperty("Name", out _));
        Assert.Equal(HttpStatusCode.OK, (await client.PostAsJsonAsync("/mvc/probe", new ProbeModel { Name = "ok" })).StatusCode);
    }

    [Fact]
    public void Swagger_filters_rewrite_versions_in_parameters_and_paths()
    {
        // The operation starts with a "version" parameter and an "id" parameter.
        var operation = new OpenApiOperation { Parameters = [new OpenApiParameter { Name = "version" }, new OpenApiParameter { Name = "id" }] };
        new RemoveVersionParameterFilter().Apply(operation, null!);
        new ApiVersionOperationFilter().Apply(operation, null!);
        // After both filters run, only "id" remains, so the version parameter is gone from the
        // operation.
        Assert.Equal(["id"], operation.Parameters.Select(p => p.Name));

        // This local function hides the static Document; each call builds a new document because
        // the filters rewrite Paths in place.
        OpenApiDocument Document() => new() { Info = new() { Version = "2" }, Paths = new() { ["/shop/v{version}/items"] = new OpenApiPathItem() } };
        var exact = Document();
        // The {version} placeholder is replaced with Info.Version, so "/shop/v{version}/items"
        // becomes "/shop/v2/items".
        new ReplaceVersoinWithExactValueInPath().Apply(exact, null!);
        Assert.Equal(["/shop/v2/items"], exact.Paths.Keys);
        var query = Document();
        new SetVersionInPathFilter().Apply(query, null!);
        // This filter keeps the template and appends the version as a query string,
        // "?api-version=2".
        Assert.Equal(["/shop/v{version}/items?api-version=2"], query.Paths.Keys);
    }

    [Fact]
    public void Conflicting_actions_merge_parameters_and_the_predicate_picks_the_version()
    {
        // Builds a description whose parameters are all required ints, so the merge can be checked
        // for keeping Type and IsRequired.
        ApiDescription Describe(params string[] names)
        {
            var description = new ApiDescription { ActionDescriptor = new ActionDescriptor() };
            foreach (var name in names) description.ParameterDescriptions.Add(new ApiParameterDescription { Name = name, Type = typeof(int), IsRequired = true });
            return description;
        }

        // Merging (a, b) with (b, c) keeps the first order in which names are seen and keeps the
        // shared "b" once, giving a, b, c.
        var merged = SwaggerHelper.ConflictingActionsResolver()([Describe("a", "b"), Describe("b", "c")]);
        Assert.Equal(["a", "b", "c"], merged.ParameterDescriptions.Select(p => p.Name));
        Assert.All(merged.ParameterDescriptions, p => Assert.Equal((typeof(int), true), (p.Type, p.IsRequired)));

        var versioned = Describe();
        // The version model is stored in the action's Properties under its own type as the key,
        // which is where the predicate reads it.
        versioned.ActionDescriptor.Properties[typeof(ApiVersionModel)] = new ApiVersionModel(new ApiVersion(1, 0));
        // Document "v1.0" matches the declared 1.0 and "v2.0" does not, while a description
        // without a version model matches any document.
        Assert.True(ActionDescriptorExtension.GetPredicate("v1.0", versioned));
        Assert.False(ActionDescriptorExtension.GetPredicate("v2.0", versioned));
        Assert.True(ActionDescriptorExtension.GetPredicate("v2.0", Describe()));
    }
}

/// <summary>
/// The collection keeps these tests from running in parallel with others in "Settings", because the
/// helper's flags are static and shared by the whole process.
/// </summary>
[Collection("Settings")]
public class WebApplicationSecretsHelperTests
{
    /// <summary>
    /// Target object for BindSection, filled from the "Jwt" section.
    /// </summary>
    public class Jwt { public string? Key { get; set; } }

    /// <summary>
    /// The in-memory data holds every key twice: once at the root and once under a "Development:"
    /// prefix, which is what the environment flags choose between.
    /// </summary>
    static WebApplicationBuilder Builder(string environment)
    {
        var builder = WebApplication.CreateBuilder(new WebApplicationOptions { EnvironmentName = environment });
        builder.Configuration.AddInMemoryCollection(new Dictionary<string, string?>
        {
            ["ConnectionStrings:Shop"] = "Host=base",
            ["Development:ConnectionStrings:Shop"] = "Host=dev",
            ["Jwt:Key"] = "base-key",
            ["Development:Jwt:Key"] = "dev-key",
        });
        return builder;
    }

    /// <summary>
    /// Returns the Shop connection string, the appsettings file name, the bound Jwt key and
    /// AllowedHosts. It also calls AddJsonFile, which the test expects to create the file in the
    /// folder.
    /// </summary>
    static (string, string, string?, string) Read(WebApplicationBuilder builder, string folder)
    {
        var jwt = new Jwt();
        builder.BindSection("Jwt", jwt);
        builder.AddJsonFile(Path.Combine(folder, "extra"));
        return (builder.GetConnectionStringName("Shop"), builder.GetFileNameJson("appsettings"), jwt.Key, builder.Configuration["AllowedHosts"]!);
    }

    [Fact]
    public void Settings_come_from_the_environment_section_only_when_asked_to()
    {
        var folder = Directory.CreateTempSubdirectory().FullName;
        try
        {
            // With the flags off, even a Development builder reads the root keys and the plain
            // file name "appsettings.json".
            Assert.Equal(("Host=base", "appsettings.json", "base-key", "*"), Read(Builder("Development"), folder));
            // AddJsonFile created "extra.json" in the folder.
            Assert.True(File.Exists(Path.Combine(folder, "extra.json")));

            var development = Builder("Development");
            // Turning on both flags makes settings and secrets come from the "Development:"
            // section.
            development.UseSettingsByEnviroment();
            development.UseSecretsByEnviroment();
            // With both flags on, the values come from the Development section and the file name
            // becomes "appsettings:Development.json".
            Assert.Equal(("Host=dev", "appsettings:Development.json", "dev-key", "*"), Read(development, folder));
            Assert.True(File.Exists(Path.Combine(folder, "extra.Development.json")));
            // The flags are still on at this point, yet a Production builder yields the root
            // values and the plain file name.
            Assert.Equal(("Host=base", "appsettings.json", "base-key", "*"), Read(Builder("Production"), folder));
        }
        finally
        {
            // The flags are private static properties, so they are reset through reflection;
            // otherwise they would stay on for later tests in the process.
            foreach (var flag in new[] { "SetSettingsByEnvironment", "SetSecretsByEnvironment" })
                typeof(WebApplicationSecretsHelper).GetProperty(flag, System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static)!.SetValue(null, false);
            Directory.Delete(folder, true);
        }
    }
}
