/*
 * Configures and starts the example host: three settings objects are bound from configuration,
 * then the PostgreSQL context, repositories, dispatcher, mapper, OpenAPI, JWT security and Blazor
 * UI are registered, and after Build the schema is created, the middleware is ordered, endpoints
 * and components are mapped, and endpoint access is reported before the server listens.
 */
using System.Text;
using Microsoft.AspNetCore.Authentication.JwtBearer;
using Microsoft.AspNetCore.Authorization;
using Microsoft.EntityFrameworkCore;
using Microsoft.IdentityModel.Tokens;
using WelnoNix.Core.BlazorComponents.Components.Selects.Components;
using WelnoNix.Core.BlazorComponents.Components.Toast.Interface;
using WelnoNix.Core.BlazorComponents.Components.Toast.Services;
using WelnoNix.Core.Contexts;
using WelnoNix.Core.Dispatcher;
using WelnoNix.Core.Entities.Extensions;
using WelnoNix.Core.Example.Components;
using WelnoNix.Core.Example.Data;
using WelnoNix.Core.GlobalExceptions;
using WelnoNix.Core.GlobalExceptions.Interfaces.Exceptions;
using WelnoNix.Core.Mapper;
using WelnoNix.Core.Mapper.Interfaces;
using WelnoNix.Core.OpenApi.Authentications.Enums;
using WelnoNix.Core.OpenApi.Middlewares;
using WelnoNix.Core.OpenApi.ValueObject.Options;
using WelnoNix.Core.OpenApi.ValueObject.Settings;
using WelnoNix.Core.Repositories;
using WelnoNix.Core.Security.Authorizations;
using WelnoNix.Core.Security.Middleware;
using WelnoNix.Core.Security.Models;
using WelnoNix.Core.Security.Services;

var builder = WebApplication.CreateBuilder(args);
var jwt = new JwtSetting();
var subscription = new ApiSubscription();
var setting = new ApplicationSetting();
// Binding comes first because jwt, subscription and setting are read later by the JWT options, the
// access manager and endpoint registration.
builder.BindSection("JwtSetting", jwt);
builder.BindSection("ApiSubscription", subscription);
builder.BindSection("ApplicationSetting", setting);

// Data, domain and use cases
var connectionString = builder.GetConnectionStringName("Shop");
builder.Services.AddDataContexts<ShopContext>(options => options.UseNpgsql(connectionString));
builder.Services.AddRepositories(typeof(Program).Assembly);
builder.Services.AddCoreEntitiesServices(o => o.EventHandlerAssemblies = [typeof(Program).Assembly]);
builder.Services.AddDispatcherAllServices(typeof(Program).Assembly);
builder.Services.AddCoreMapper(typeof(Program).Assembly);

// Web: errors, documents, security
builder.Services.AddGlobalExceptionHandler();
builder.AddOpenApiConfigurations(d =>
{
    d.Title = "WelnoNix Example API";
    d.Version = "1.0";
    d.Description = "Productos de ejemplo sobre WelnoNix.Core";
    d.UseSwaggerUI = true;
    d.Configuration = new() { DocumentTitle = "Example", RoutePrefix = "swagger", VirtualPath = "", RelativePath = "" };
}, v => { v.Version = "1.0.0"; v.Service = "welnonix-example"; v.Commit = "a1b2c3d4e5"; v.Timestamp = DateTime.UtcNow; }, _ => { });
builder.Services.AddAuthenticationUi(AuthenticationSchemeType.Bearer);
builder.Services.AddAuthentication(JwtBearerDefaults.AuthenticationScheme).AddJwtBearer(o =>
{
    // Keeps the token's claim names as issued instead of mapping them to the handler's long
    // claim-type names.
    o.MapInboundClaims = false;
    // Tokens are checked against the configured issuer and audience and signed with the UTF-8
    // bytes of SecretKey.
    o.TokenValidationParameters = new()
    {
        ValidIssuer = jwt.ValidIssuer,
        ValidAudience = jwt.ValidAudience,
        IssuerSigningKey = new SymmetricSecurityKey(Encoding.UTF8.GetBytes(jwt.SecretKey)),
    };
});
builder.Services.AddAuthorization(o => o.AddPolicy("Bearer", p => p.AddAuthenticationSchemes(JwtBearerDefaults.AuthenticationScheme).RequireAuthenticatedUser()));
// Being the last registration for the interface, this provider is the one resolved;
// AddAuthorization above adds only the Bearer policy, not the Products.* policies used by the
// endpoints.
builder.Services.AddSingleton<IAuthorizationPolicyProvider, DynamicAuthorizationPolicyProvider>();
builder.Services.AddSingleton<IAuthorizationHandler, PermissionHandler>();
builder.Services.AddSingleton(subscription);

// UI
builder.Services.AddRazorComponents().AddInteractiveServerComponents();
builder.Services.AddScoped<IToastService, ToastService>();
builder.Services.AddSingleton(new DropDownSelectDefaults { ShowSearchThreshold = 3 });

var app = builder.Build();
// The returned instance is dropped; the call makes the container build the service at startup, and
// it throws if the service is not registered.
app.Services.GetRequiredService<IStartupProfiles>();
// EnsureCreatedAsync creates the database and schema only if the database does not exist and runs
// no migrations; disposing the scope disposes the context.
using (var scope = app.Services.CreateScope())
    await scope.ServiceProvider.GetRequiredService<ShopContext>().Database.EnsureCreatedAsync();

app.UseGlobalExceptionHandler(app.Environment.IsDevelopment(), app.Services.GetRequiredService<IWebExceptionHandler>());
app.UseSecurityHeadersConfigure();
app.UseAuthentication();
app.UseAuthorization();
// Placed after authentication and authorization, so HttpContext.User is already set when it runs;
// the app itself is passed as a constructor argument.
app.UseMiddleware<AccessMiddleware>(app);
app.UseAntiforgery();
app.UseScalarConfiguration(app.Services.GetRequiredService<SwaggerDocOptions>());
app.UseRegisterEndpoints(setting, [typeof(Program).Assembly]);
app.MapStaticAssets();
app.MapRazorComponents<App>().AddInteractiveServerRenderMode();

var access = new AccessByEndpointManagement(app, subscription);
// Awaited before app.Run, so the server starts listening only after NotifyAccess completes, and an
// exception here ends startup.
await access.NotifyAccess(access.GetAccessInformation());

app.Run();

public partial class Program;
