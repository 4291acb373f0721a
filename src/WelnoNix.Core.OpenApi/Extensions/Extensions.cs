/*
 * Wires shared hosting defaults into an application builder: OpenTelemetry logs, metrics and
 * traces, a liveness health check, service discovery and resilient HttpClient defaults, plus the
 * endpoints that expose health and status. AddOpenTelemetryServicesDefaults runs on the builder
 * before the app is built and calls ConfigureOpenTelemetry and AddDefaultHealthChecks, while
 * MapDefaultEndpoints runs later on the built WebApplication. The two path constants are shared by
 * the endpoint mappings and the tracing filter.
 */
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Diagnostics.HealthChecks;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Diagnostics.HealthChecks;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.ServiceDiscovery;
using Npgsql;
using OpenTelemetry;
using OpenTelemetry.Logs;
using OpenTelemetry.Metrics;
using OpenTelemetry.Resources;
using OpenTelemetry.Trace;

namespace WelnoNix.Core.OpenApi.Extensions;

/// <summary>
/// Métodos de extensão para configurar recursos padrão .
/// Este projeto deve ser referenciado pelos projetos de serviço em uma solução para adicionar descoberta de serviço, resiliência, verificações de saúde e OpenTelemetry.
/// Para saber mais sobre como usar este projeto, consulte https://aka.ms/dotnet/aspire/service-defaults
/// </summary>
public static class Extensions
{
    /// <summary>
    /// Shared by MapDefaultEndpoints and the tracing filter, so changing it moves the route and
    /// keeps it excluded from traces.
    /// </summary>
    private const string HealthEndpointPath = "/health";
    private const string AlivenessEndpointPath = "/alive";

    /// <summary>
    /// Case-insensitive prefix match: "Test", "Testing" and "test-ci" all count, while
    /// "IntegrationTest" does not.
    /// </summary>
    private static bool IsTestEnvironment(IHostEnvironment environment)
        => environment.EnvironmentName.StartsWith("Test", StringComparison.OrdinalIgnoreCase);
    
    /// <summary>
    /// Configura o OpenTelemetry para um builder de aplicação host.
    /// </summary>   
    /// <typeparam name="TBuilder"></typeparam>
    /// <param name="builder"></param>
    /// <returns></returns>
    public static TBuilder AddOpenTelemetryServicesDefaults<TBuilder>(this TBuilder builder) where TBuilder : IHostApplicationBuilder
    {
        builder.ConfigureOpenTelemetry();
        builder.AddDefaultHealthChecks();
        builder.Services.AddServiceDiscovery();
        // Applies to every HttpClient created through the HTTP client factory, giving each the
        // standard resilience pipeline and service-discovery name resolution.
        builder.Services.ConfigureHttpClientDefaults(http =>
        {
            http.AddStandardResilienceHandler();
            http.AddServiceDiscovery();
        });
        return builder;
    }
    /// <summary>
    /// Configura o OpenTelemetry para gerar traces, métricas e logs.
    /// </summary>
    /// <typeparam name="TBuilder"></typeparam>
    /// <param name="builder"></param>
    /// <returns></returns>
    public static TBuilder ConfigureOpenTelemetry<TBuilder>(this TBuilder builder) where TBuilder : IHostApplicationBuilder
    {
        using ILoggerFactory loggerFactory = LoggerFactory.Create(loggingBuilder => loggingBuilder.AddConsole());
        // Short-lived console logger, disposed when the method returns, used only to report
        // configuration problems during setup.
        ILogger logger = loggerFactory.CreateLogger(typeof(Extensions));
        
        string? endpoint = builder.Configuration["OTEL_EXPORTER_OTLP_ENDPOINT"];
        string? headers = builder.Configuration["OTEL_EXPORTER_OTLP_HEADERS"];
        string? protocol = builder.Configuration["OTEL_EXPORTER_OTLP_PROTOCOL"];
        
		// Returns before any OpenTelemetry logging, metric or trace providers are registered.
		if (IsTestEnvironment(builder.Environment)) 
        {
            if (logger.IsEnabled(LogLevel.Warning)) 
            {
                logger.LogWarning("OpenTelemetry export is disabled for test environments ({EnvironmentName}).", builder.Environment.EnvironmentName);
            }
            return builder;
		}

        if (string.IsNullOrEmpty(endpoint) && logger.IsEnabled(LogLevel.Warning)) 
        {
            logger.LogWarning("OTEL_EXPORTER_OTLP_ENDPOINT is not configured. OpenTelemetry export will be disabled.");
            return builder;
        }

        // Missing headers or protocol only produce a warning; setup continues regardless.
        if (string.IsNullOrEmpty(headers) && logger.IsEnabled(LogLevel.Warning)) 
        {
            logger.LogWarning("OTEL_EXPORTER_OTLP_HEADERS is not configured. OpenTelemetry export may not work correctly.");
        }
        
        if (string.IsNullOrEmpty(protocol) && logger.IsEnabled(LogLevel.Warning)) 
        {
            logger.LogWarning("OTEL_EXPORTER_OTLP_PROTOCOL is not configured. Using default protocol.");
        }

        builder.Logging.AddOpenTelemetry(logging =>
        {
            logging.IncludeFormattedMessage = true;
            logging.IncludeScopes = true;
        });

        builder.Services.AddOpenTelemetry()
            .WithMetrics(metrics =>
            {
                metrics.AddAspNetCoreInstrumentation()
                    .AddHttpClientInstrumentation()
                    .AddRuntimeInstrumentation()
                    .AddNpgsqlInstrumentation();
            })
            .WithTracing(tracing =>
            {
                // StartsWithSegments matches whole path segments, so /health and /health/ready are
                // not traced but /healthz still is.
                tracing.AddAspNetCoreInstrumentation(options =>
                    options.Filter = context =>
                        !context.Request.Path.StartsWithSegments(HealthEndpointPath) &&
                        !context.Request.Path.StartsWithSegments(AlivenessEndpointPath));
            });

        builder.AddOpenTelemetryExporters();
        return builder;
    }

    private static TBuilder AddOpenTelemetryExporters<TBuilder>(this TBuilder builder) where TBuilder : IHostApplicationBuilder
    {
        // Uses IsNullOrWhiteSpace, so an endpoint of only spaces gets the resource registration
        // but no OTLP exporter.
        var useOtlpExporter = !string.IsNullOrWhiteSpace(builder.Configuration["OTEL_EXPORTER_OTLP_ENDPOINT"]);

        string? serviceName = builder.Configuration["OTEL_EXPORTER_OTLP_SERVICE_NAME"];
        bool hasServiceName = !string.IsNullOrWhiteSpace(serviceName);

        // Example: service name "orders" in environment "Production" gives the resource name
        // "orders-production"; without a configured service name the application name takes its
        // place.
        string environmentName = builder.Environment.EnvironmentName.ToLower();

        if (hasServiceName)
        {
            builder.Services.AddOpenTelemetry()
           .ConfigureResource(r => r.AddService(serviceName + "-" + environmentName));
        }
        else
        {
            builder.Services.AddOpenTelemetry()
           .ConfigureResource(r => r.AddService(builder.Environment.ApplicationName + "-" + environmentName));
        }

        if (useOtlpExporter)
        {
            // Sends logs, metrics and traces to the configured OTLP endpoint.
            builder.Services.AddOpenTelemetry().UseOtlpExporter();
        }
        return builder;
    }

    /// <summary>
    /// Adiciona verificações de saúde padrão ao serviço.
    /// </summary>
    /// <typeparam name="TBuilder"></typeparam>
    /// <param name="builder"></param>
    /// <returns></returns>
    public static TBuilder AddDefaultHealthChecks<TBuilder>(this TBuilder builder) where TBuilder : IHostApplicationBuilder
    {
        // The "self" check always reports healthy and carries the "live" tag that the /alive
        // mapping filters on.
        builder.Services.AddHealthChecks()
            .AddCheck("self", () => HealthCheckResult.Healthy(), ["live"]);
        return builder;
    }

    /// <summary>
    /// Mapeia pontos de extremidade de verificação de integridade para o aplicativo.
    /// </summary>
    /// <param name="app"></param>
    /// <returns></returns>
    public static WebApplication MapDefaultEndpoints(this WebApplication app)
    {
        // /health runs every registered check, while /alive runs only checks tagged "live", so the
        // other checks do not affect it.
        app.MapHealthChecks(HealthEndpointPath);
        app.MapHealthChecks(AlivenessEndpointPath, new HealthCheckOptions { Predicate = r => r.Tags.Contains("live") });
        // Also maps the versioned status endpoint on the same application.
        app.UseStatusEndpoint();
        return app;
    }
}
