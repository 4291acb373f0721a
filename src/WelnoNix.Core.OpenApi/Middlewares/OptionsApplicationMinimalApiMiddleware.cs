/*
 * Wires the request pipeline for API documentation and endpoint discovery. UseScalarConfiguration
 * calls UseSwaggerConfiguration, maps the OpenAPI document and then the Scalar reference,
 * registering one Scalar document per API version group. Scalar and the Swagger UI both build
 * their JSON routes from the same DocumentTitle, group name and RoutePrefix, so these must stay in
 * step with the Swashbuckle RouteTemplate. UseRegisterEndpoints finds endpoint-mapping methods by
 * reflection and invokes each with the app and the application settings.
 */
using WelnoNix.Core.OpenApi.Extensions;
using WelnoNix.Core.OpenApi.ValueObject.Options;
using WelnoNix.Core.OpenApi.ValueObject.Settings;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Routing;
using Microsoft.Extensions.Configuration;
using Scalar.AspNetCore;
using Swashbuckle.AspNetCore.SwaggerGen;
using Swashbuckle.AspNetCore.SwaggerUI;
using System;
using System.IO;
using System.Linq;
using System.Reflection;

namespace WelnoNix.Core.OpenApi.Middlewares;

public static class OptionsApplicationMinimalApiMiddleware
{
    public static WebApplication UseScalarConfiguration(this WebApplication app, SwaggerDocOptions swaggerDocOptions, ScalarTheme scalarTheme = ScalarTheme.Moon)
    {
        app.MapDefaultEndpoints();
        app.UseSwaggerConfiguration(swaggerDocOptions);
        // Serves the document produced by AddOpenApi and its document transformers, at a route
        // separate from the Swashbuckle JSON.
        app.MapOpenApi("/openapi/{documentName}.json");
        app.MapScalarApiReference(options =>
        {
            options.Title = swaggerDocOptions.Title;
            app
            .DescribeApiVersions()
            .ToList()
            .ForEach(desc =>
            {
                var openApiDocumentName = desc.GroupName;
                var documentTitle = swaggerDocOptions.Configuration.DocumentTitle + " - " + desc.GroupName;
                // With DocumentTitle "Orders", group "v1" and no RoutePrefix this yields
                // "Orders/v1/swagger.json". That route is only served by the template
                // UseSwaggerConfiguration maps when UseSwaggerUI is set.
                var openApiRoute = $"{swaggerDocOptions.Configuration.DocumentTitle}/{desc.GroupName}/{swaggerDocOptions.Configuration.RoutePrefix ?? "swagger"}{".json"}";

                options.AddDocument(
                    openApiDocumentName,
                    documentTitle,
                    openApiRoute
                    );
            });

            options.Theme = scalarTheme;
            options.DefaultHttpClient = new(ScalarTarget.CSharp, ScalarClient.HttpClient);
        });

        return app;
    }

    public static WebApplication UseSwaggerConfiguration(this WebApplication app, SwaggerDocOptions swaggerDocOptions)
    {
        app.UseStaticFiles();

        // UseStaticFiles is registered first, so it sees the path before this prefix is stripped;
        // later middleware sees paths relative to "/" + VirtualPath.
        app.UsePathBase("/" + swaggerDocOptions.Configuration.VirtualPath);

        if(swaggerDocOptions.UseSwaggerUI)
        {

            app.UseSwagger(opts =>
            {
                opts.RouteTemplate = $"/{swaggerDocOptions.Configuration.DocumentTitle}/{{documentName}}/{swaggerDocOptions.Configuration.RoutePrefix ?? "swagger"}.json";
                // Rewrites the servers list on each serialization, so requests sent from the UI go
                // under the virtual path.
                opts.PreSerializeFilters.Add((Swagger, HttpReq) =>
                {
                    Swagger.Servers =
                    [
                        new() { Url = "/" + swaggerDocOptions.Configuration.VirtualPath }
                    ];
                });
            });

            app.UseSwaggerUI(opts =>
            {
                var wwwRootPath = Path.Combine(Directory.GetCurrentDirectory(), "wwwroot");
                var cssPath = "Assests/css/swagger-custom-material.css";
                var fullCssPath = Path.Combine(wwwRootPath, cssPath);
                // Custom CSS and script are injected only when the files exist under wwwroot in
                // the current working directory. The browser URL is built from RelativePath, not
                // from that disk path.
                if (File.Exists(fullCssPath))
                {
                    opts.InjectStylesheet(swaggerDocOptions.Configuration.RelativePath + "/" + cssPath);
                }

                var metroJsPath = "Assests/js/swagger-custom-material.js";
                var fullMetroJsPath = Path.Combine(wwwRootPath, metroJsPath);
                if (File.Exists(fullMetroJsPath))
                {
                    opts.InjectJavascript(swaggerDocOptions.Configuration.RelativePath + "/" + metroJsPath);
                }

                // A depth of -1 hides the models section in the UI.
                opts.DefaultModelsExpandDepth(-1);

                opts.EnableFilter();

                opts.DisplayRequestDuration();

                opts.DocumentTitle = swaggerDocOptions.Configuration.DocumentTitle ?? "Swagger Api";

                opts.RoutePrefix = swaggerDocOptions.Configuration.RoutePrefix ?? "swagger";

                string SwaggerBasePath = swaggerDocOptions.Configuration.RelativePath;

                app
                .DescribeApiVersions()
                .ToList()
                .ForEach(desc =>
                {
                    // Same shape as the Scalar route but prefixed with RelativePath, for example
                    // "/api/Orders/v1/swagger.json" when RelativePath is "/api".
                    var url = $"{SwaggerBasePath}/{swaggerDocOptions.Configuration.DocumentTitle}/{desc.GroupName}/{opts.RoutePrefix}.json";

                    var name = swaggerDocOptions.Configuration.DocumentTitle + " - " + desc.GroupName;
                    opts.SwaggerEndpoint(url, name ?? string.Empty);
                });

                opts.EnablePersistAuthorization();
            });
        }

        return app;
    }

    /// <summary>
    /// Discovery takes public static methods whose return type and first parameter are both
    /// IEndpointRouteBuilder. Each is called with exactly two arguments, so matching methods must
    /// take a second parameter that accepts an ApplicationSetting.
    /// </summary>
    public static void UseRegisterEndpoints(
        this WebApplication app,
        ApplicationSetting microserviceConfig,
        Assembly[] assemblies)
    {
        var endpointMethods = assemblies
            .Where(assembly =>
            {
                // An assembly whose types cannot all be loaded is skipped with a console warning
                // instead of stopping startup.
                try
                {
                    return assembly.GetTypes().Any(type =>
                        type.GetMethods(BindingFlags.Public | BindingFlags.Static).Any(method =>
                        {
                            var parameters = method.GetParameters();

                            return method.IsStatic &&
                                   method.IsPublic &&
                                   method.ReturnType == typeof(IEndpointRouteBuilder) &&
                                   parameters.Length >= 1 &&
                                   (parameters[0].ParameterType == typeof(IEndpointRouteBuilder));
                        })
                    );
                }
                catch (ReflectionTypeLoadException ex)
                {
                    Console.WriteLine($"Warning: Unable to load types from assembly {assembly.FullName}: {ex.Message}");
                    return false;
                }
            })
            .ToList()
            .SelectMany(assembly => assembly.GetTypes())
            .SelectMany(type => type.GetMethods(BindingFlags.Public | BindingFlags.Static), (type, method) => new { Method = method, Type = type })
            .Where(pair =>
            {
                var parameters = pair.Method.GetParameters();

                return pair.Method.IsStatic &&
                       pair.Method.IsPublic &&
                       pair.Method.ReturnType == typeof(IEndpointRouteBuilder)
                       && parameters.Length >= 1
                       &&
                       (
                        parameters[0].ParameterType == typeof(IEndpointRouteBuilder)
                       );
            })
            .ToList();

        endpointMethods.ForEach((endpoint) =>
        {
            try
            {
                endpoint.Method.Invoke(null, new object[] { app, microserviceConfig });
            }
            catch (Exception exception)
            {
                Console.WriteLine($"❌ Error invoking method {endpoint.Method.Name} in {endpoint.Type.FullName}: {exception.Message}");
                // The error is logged and rethrown, so startup stops at the first failing method;
                // methods invoked earlier have already mapped their routes.
                throw;
            }
        });
    }
}
