/*
 * Registers the services behind the documentation pipeline. AddOpenApiConfigurations adds
 * telemetry defaults, the Swashbuckle and versioning setup from AddSwaggerConfigurations, and the
 * ASP.NET Core OpenAPI generator. AddSwaggerConfigurations runs each configuration action once on
 * a new instance and registers that instance as a singleton, so every consumer resolves the same
 * configured object.
 */
using WelnoNix.Core.OpenApi.Extensions;
using WelnoNix.Core.OpenApi.Extensions.MinimalApi.Extensions;
using WelnoNix.Core.OpenApi.ValueObject.Options;
using WelnoNix.Core.OpenApi.ValueObject.Settings;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Options;
using Swashbuckle.AspNetCore.SwaggerGen;
using System;

namespace WelnoNix.Core.OpenApi.Middlewares;

public static class OptionsServicesMinimalApiMiddleware
{
    public static WebApplicationBuilder AddOpenApiConfigurations(
        this WebApplicationBuilder builder,
        Action<SwaggerDocOptions> swaggerDocOptions,
        Action<ApplicationVersion> applicationVersion,
        Action<CorsSettings> corsSettings)
    {
        builder.AddOpenTelemetryServicesDefaults();
        builder.AddSwaggerConfigurations(swaggerDocOptions,applicationVersion,corsSettings);
        builder.Services.AddOpenApi();
        return builder;
    }

    public static WebApplicationBuilder AddSwaggerConfigurations(
        this WebApplicationBuilder builder,
        Action<SwaggerDocOptions> swaggerDocOptions,
        Action<ApplicationVersion> applicationVersion,
        Action<CorsSettings> corsSettings)
    {
        // All three actions are checked before anything is registered, so a null argument leaves
        // the service collection unchanged.
        ArgumentNullException.ThrowIfNull(swaggerDocOptions, nameof(swaggerDocOptions));
        ArgumentNullException.ThrowIfNull(applicationVersion, nameof(applicationVersion));
        ArgumentNullException.ThrowIfNull(corsSettings, nameof(corsSettings));

        CorsSettings corsSettingsSection = new();

        corsSettings.Invoke(corsSettingsSection);

        builder.Services.AddSingleton(corsSettingsSection);


        SwaggerDocOptions swaggerDocOptionsSection = new();

        swaggerDocOptions.Invoke(swaggerDocOptionsSection);

        builder.Services.AddSingleton(swaggerDocOptionsSection);

        ApplicationVersion applicationVersionConfig = new();

        applicationVersion.Invoke(applicationVersionConfig);

        builder.Services.AddSingleton(applicationVersionConfig);

        builder.Services.AddEndpointsApiExplorer();
        builder.Services.AddApiVersioning(options =>
        {
            // Adds the supported and deprecated API version headers to responses.
            options.ReportApiVersions = true;

        }).AddApiExplorer(options =>
        {
            // Group names become "v" plus the formatted version, such as "v1". These are the
            // GroupName values the application middleware turns into document titles and JSON
            // routes.
            options.GroupNameFormat = "'v'VVV";
            options.SubstituteApiVersionInUrl = true;
        });

        // The options system picks up ConfigureSwaggerOptions when SwaggerGenOptions are built,
        // alongside the inline setup below.
        builder.Services.AddTransient<IConfigureOptions<SwaggerGenOptions>, ConfigureSwaggerOptions>();

        builder.Services.AddSwaggerGen(options =>
        {
            options.OperationFilter<SwaggerDefaultValues>();
            options.EnableAnnotations();
            options.SupportNonNullableReferenceTypes();
        });

        return builder;
    }
}
