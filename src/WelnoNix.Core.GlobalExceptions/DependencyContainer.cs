using System.Reflection;

using WelnoNix.Core.GlobalExceptions.Handlers;
using WelnoNix.Core.GlobalExceptions.Interfaces.Exceptions;

using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.DependencyInjection;

namespace WelnoNix.Core.GlobalExceptions;

/// <summary>
/// Container de dependencias utilitario para la configuración de gestor de excepciones en proyectos de Web APIs.
/// </summary>
public static class DependencyContainer
{
    /// <summary>
    /// Agrega el servicio del <see cref="IWebExceptionHandler"/> a la configuración de dependencias de la aplicación, el cuál
    /// es usado para controlar la generación de respuestas para excepciones no atendidas.
    /// </summary>
    /// <param name="services">Configuración de dependencias.</param>
    /// <param name="exceptionHandlersAssembly">Ensamblado que contiene las clases heredadas de <see cref="IExceptionHandler{ExceptionType}"/>.</param>
    /// <returns>Configuración de dependencias.</returns>
    public static IServiceCollection AddGlobalExceptionHandler(this IServiceCollection services, Assembly exceptionHandlersAssembly)
    {
        // Se registra el controlador de excepciones web.
        services.AddSingleton<IWebExceptionHandler>(provider =>
        {
            // The logger is resolved inside the factory. Because the registration is a singleton,
            // the factory runs once, on first resolution.
            var logger = provider.GetRequiredService<Microsoft.Extensions.Logging.ILogger<WebExceptionHandler>>();
            return new WebExceptionHandler(exceptionHandlersAssembly, logger);
        });

        return services;
    }

    /// <summary>
    /// Agrega el servicio del <see cref="IWebExceptionHandler"/> a la configuración de dependencias de la aplicación, el cuál
    /// es usado para controlar la generación de respuestas para excepciones no atendidas.
    /// </summary>
    /// <param name="services">Configuración de dependencias.</param>
    /// <returns>Configuración de dependencias.</returns>
    public static IServiceCollection AddGlobalExceptionHandler(this IServiceCollection services)
    {
        // GetExecutingAssembly returns this library's assembly, not the caller's. Callers whose
        // handlers live in their own assembly must use the overload that takes an assembly.
        return services.AddGlobalExceptionHandler(Assembly.GetExecutingAssembly());
    }

    /// <summary>
    /// Configura el uso de middleware para administración de excepciones.
    /// </summary>
    /// <param name="app">Configuración de la aplicación.</param>
    /// <param name="includeDetails">Indica si deben incluirse detalles de excepción.</param>
    /// <param name="handler">Implementación de <see cref="IWebExceptionHandler"/>.</param>
    /// <returns>Configuración de la aplicación.</returns>
    public static IApplicationBuilder UseGlobalExceptionHandler(this IApplicationBuilder app, bool includeDetails, IWebExceptionHandler handler)
    {
        // The middleware only catches exceptions thrown by components added after it, so call this
        // early in the pipeline. The caller passes the handler instance explicitly; it is not
        // resolved here.
        app.UseMiddleware<WebExceptionHandlerMiddleware>(includeDetails, handler);

        return app;
    }
}
