/*
 * Registers the core entity services on an IServiceCollection and applies process-wide settings
 * from CoreEntitiesOptions. A caller-supplied delegate edits a fresh options object; the method
 * then registers the domain event hub and transaction, sets the default thread cultures,
 * initializes DateTimeHelper with a time zone, registers the application version and scans
 * assemblies for domain event handlers. Culture and time zone are global side effects rather than
 * container registrations, so they take hold as soon as the method runs.
 */
using WelnoNix.Core.Entities.Interfaces.Events;
using WelnoNix.Core.Entities.Interfaces.Repository;
using WelnoNix.Core.Entities.Interfaces.Version;
using WelnoNix.Core.Entities.Localizations.Utilities;
using WelnoNix.Core.Entities.Services;
using WelnoNix.Core.Entities.Versions;
using Microsoft.Extensions.DependencyInjection;
using System.Globalization;
using System.Reflection;

namespace WelnoNix.Core.Entities.Extensions;


public static class DependencyContainer
{
    public static IServiceCollection AddCoreEntitiesServices(this IServiceCollection services,
        Action<CoreEntitiesOptions>? options = null)
    {
        CoreEntitiesOptions coreOptions = new();
        options?.Invoke(coreOptions);

        // Open generic registration: resolving IDomainEventHub<SomeEvent> yields
        // DomainEventHub<SomeEvent>, one instance per scope.
        services.AddScoped(typeof(IDomainEventHub<>), typeof(DomainEventHub<>));
        services.AddTransient<IDomainTransaction, DomainTransaction>();

        // A blank value skips the step; an unknown culture name throws CultureNotFoundException.
        if (!string.IsNullOrWhiteSpace(coreOptions.CultureName))
        {
            CultureInfo culture = new(coreOptions.CultureName);
            CultureInfo.DefaultThreadCurrentCulture = culture;
            CultureInfo.DefaultThreadCurrentUICulture = culture;
        }

        if (!string.IsNullOrWhiteSpace(coreOptions.TimeZoneId))
        {
            // An unknown zone ID throws TimeZoneNotFoundException during registration.
            DateTimeHelper.Initialize(TimeZoneInfo.FindSystemTimeZoneById(coreOptions.TimeZoneId));
        }

        if (!string.IsNullOrWhiteSpace(coreOptions.ApplicationVersion))
        {
            services.AddSingleton<IApplicationInformation>(new ApplicationInformation(coreOptions.ApplicationVersion));
        }

        // A null or empty assembly array skips scanning.
        if (coreOptions.EventHandlerAssemblies is { Length: > 0 })
        {
            RegisterEventHandlers(services, coreOptions.EventHandlerAssemblies);
        }

        return services;
    }

    private static void RegisterEventHandlers(IServiceCollection services, Assembly[] assemblies)
    {
        // Pairs every concrete type with each IDomainEventHandler<> it implements, so a class
        // handling two event types yields two registrations; GetTypes throws
        // ReflectionTypeLoadException if any type fails to load.
        var pairs = assemblies
            .SelectMany(assembly => assembly.GetTypes())
            .Where(type => !type.IsAbstract && !type.IsInterface)
            .SelectMany(type => type.GetInterfaces(), (implementation, iface) => new { Implementation = implementation, Interface = iface })
            .Where(pair => pair.Interface.IsGenericType &&
                           pair.Interface.GetGenericTypeDefinition() == typeof(IDomainEventHandler<>))
            .Select(pair => new { ServiceType = pair.Interface, ImplementationType = pair.Implementation })
            .ToList();

        foreach (var pair in pairs)
        {
            // AddScoped appends rather than replaces, so several handlers of one event can all be
            // resolved as an IEnumerable.
            services.AddScoped(pair.ServiceType, pair.ImplementationType);
        }
    }
}
