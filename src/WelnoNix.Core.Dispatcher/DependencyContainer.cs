using System.Diagnostics.CodeAnalysis;
using System.Reflection;
using Microsoft.Extensions.DependencyInjection;
using WelnoNix.Core.Dispatcher.Dispatchers;
using WelnoNix.Core.Dispatcher.Interfaces.Commands;
using WelnoNix.Core.Dispatcher.Interfaces.Dispatchers;
using WelnoNix.Core.Dispatcher.Interfaces.Queries;
using WelnoNix.Core.Dispatcher.Interfaces.Presenters;
using WelnoNix.Core.Validators;
using WelnoNix.Core.Dispatcher.Abstractions;

namespace WelnoNix.Core.Dispatcher;

/// <summary>
/// Dependency injection container for registering dispatcher services.
/// </summary>
/// <remarks>
/// This static class provides extension methods to set up the DI container
/// for the dispatcher services. It registers all necessary components for
/// CQRS pattern implementation.
/// </remarks>
[ExcludeFromCodeCoverage]
public static class DependencyContainer
{
    /// <summary>
    /// Registers all dispatcher services in the dependency injection container.
    /// </summary>
    /// <param name="services">The service collection to add services to.</param>
    /// <returns>The service collection for chaining.</returns>
    /// <remarks>
    /// This method registers the following services:
    /// <ul>
    /// <li>ICommandDispatcher - Scoped, for dispatching commands</li>
    /// <li>IQueryDispatcher - Scoped, for dispatching queries</li>
    /// <li>IDispatcher - Scoped, default dispatcher (DefaultDispatcher)</li>
    /// </ul>
    /// 
    /// <para>
    /// Usage example:
    /// </para>
    /// <code>
    /// services.AddDispatcherServices();
    /// </code>
    /// </remarks>
    public static IServiceCollection AddDispatcherServices(this IServiceCollection services)
    {
        // Scoped so dispatchers resolve handlers from the same request scope.
        services.AddScoped<ICommandDispatcher, CommandDispatcher>();
        services.AddScoped<IQueryDispatcher, QueryDispatcher>();
        
        services.AddScoped<IDispatcher, DefaultDispatcher>();

        return services;
    }

    /// <summary>
    /// Registers all command and query handlers from the specified assemblies.
    /// </summary>
    /// <param name="services">The service collection to add services to.</param>
    /// <param name="assemblies">Assemblies to scan for handlers. If empty, all loaded assemblies will be scanned.</param>
    /// <returns>The service collection for chaining.</returns>
    /// <remarks>
    /// This method automatically discovers and registers handlers that implement:
    /// <ul>
    /// <li>ICommandHandler&lt;TCommand, TOutputPort&gt; - for commands</li>
    /// <li>IQueryHandler&lt;TQuery, TOutputPort&gt; - for queries</li>
    /// </ul>
    /// 
    /// <para>
    /// Usage examples:
    /// </para>
    /// <list type="bullet">
    /// <item>
    /// <description>
    /// Scan specific assemblies:
    /// <code>services.AddHandlersDispatcherServices(typeof(MyApp.Domain.UserHandler).Assembly);</code>
    /// </description>
    /// </item>
    /// <item>
    /// <description>
    /// Scan all loaded assemblies:
    /// <code>services.AddHandlersDispatcherServices();</code>
    /// </description>
    /// </item>
    /// </list>
    /// </remarks>
    public static IServiceCollection AddHandlersDispatcherServices(this IServiceCollection services, params Assembly[] assemblies)
    {
        // Null or empty means every assembly loaded at call time. Assemblies loaded later are not
        // scanned.
        if (assemblies == null || assemblies.Length == 0)
        {
            assemblies = AppDomain.CurrentDomain.GetAssemblies();
        }

        RegisterHandlers(services, assemblies, typeof(ICommandHandler<,>));
        RegisterHandlers(services, assemblies, typeof(IQueryHandler<,>));

        return services;
    }

    /// <summary>
    /// Registers validators from the indicated assemblies into the dependency injection container.
    /// </summary>
    /// <param name="services">The service collection to add services to.</param>
    /// <param name="assemblies">
    /// The assemblies to be scanned for validators. If not provided or empty, all loaded assemblies will be used.
    /// </param>
    /// <returns>The service collection for chaining.</returns>
    /// <remarks>
    /// This method automatically discovers and registers validators that implement:
    /// <ul>
    /// <li>IValidator&lt;T&gt; - for entity or model validation</li>
    /// </ul>
    /// 
    /// <para>
    /// Usage examples:
    /// </para>
    /// <list type="bullet">
    /// <item>
    /// <description>
    /// Scan specific assemblies:
    /// <code>services.AddValidatorsDispatcherServices(typeof(MyApp.Domain.UserValidator).Assembly);</code>
    /// </description>
    /// </item>
    /// <item>
    /// <description>
    /// Scan all loaded assemblies:
    /// <code>services.AddValidatorsDispatcherServices();</code>
    /// </description>
    /// </item>
    /// </list>
    /// </remarks>
    public static IServiceCollection AddValidatorsDispatcherServices(
        this IServiceCollection services,
        params Assembly[] assemblies)
    {
        var assemblyInput =
            assemblies == null || assemblies.Length == 0
                ? AppDomain.CurrentDomain.GetAssemblies()
                : assemblies;

        // Null entries and duplicates are removed before filtering, so each assembly is scanned
        // for validators once.
        var assembliesToRegister = assemblyInput
            .Where(a => a != null)
            .Distinct()
            .Where(a => IsCandidateAssembly(a!))
            .ToArray();

        services.AddValidators(assembliesToRegister!);

        return services;
    }

    /// <summary>
    /// Decides which assemblies are scanned for validators. Handler, controller and presenter scans
    /// do not use this filter.
    /// </summary>
    private static bool IsCandidateAssembly(Assembly a)
    {
        if (a == null) return false;

        // Skip dynamically generated assemblies (Moq, proxies, etc.)
        if (a.IsDynamic) return false;

        var name = a.GetName().Name;
        // Assemblies without a simple name are never scanned.
        if (string.IsNullOrEmpty(name)) return false;

        // Skip known framework/vendor assemblies
        var blacklistedPrefixes = new[]
        {
            "System", "Microsoft", "netstandard", "mscorlib", "Newtonsoft",
            "xunit", "nunit", "MSTest", "TestHost"
        };
        // Prefix match, case-insensitive. An application assembly named "Systematic.Core" or
        // "MSTestHelpers" is skipped as well.
        foreach (var prefix in blacklistedPrefixes)
            if (name.StartsWith(prefix, StringComparison.OrdinalIgnoreCase))
                return false;

        // Skip Moq / DynamicProxy style names explicitly
        if (name.StartsWith("Castle", StringComparison.OrdinalIgnoreCase)) return false;
        if (name.StartsWith("Moq", StringComparison.OrdinalIgnoreCase)) return false;
        if (name.Equals("DynamicProxyGenAssembly2", StringComparison.OrdinalIgnoreCase)) return false;

        return true;
    }

    /// <summary>
    /// Registers handlers implementing the specified open generic type from the provided assemblies.
    /// </summary>
    /// <param name="services">The service collection to which the handlers will be registered.</param>
    /// <param name="assemblies">An array of assemblies to scan for handlers.</param>
    /// <param name="openGenericType">The open generic type (e.g., ICommandHandler&lt;,&gt; or IQueryHandler&lt;,&gt;) to match against.</param>
    private static void RegisterHandlers(IServiceCollection services, Assembly[] assemblies, Type openGenericType)
    {
        // Types in a namespace containing ".Behaviors" or with a name ending in "Behavior" are
        // skipped, even when they implement a handler interface.
        assemblies
            .SelectMany(assembly => GetLoadableTypes(assembly))
            .Where(type => !type.IsAbstract && !type.IsInterface)
            .Where(type => type.Namespace == null || !type.Namespace.Contains(".Behaviors"))
            .Where(type => !type.Name.EndsWith("Behavior"))
            .SelectMany(type => type.GetInterfaces().Select(iface => new KeyValuePair<Type, Type>(type, iface)))
            .Where(pair => pair.Value.IsGenericType && pair.Value.GetGenericTypeDefinition() == openGenericType)
            .ToList()
            .ForEach(typePair =>
            {
                // The first registration for a closed handler interface wins. Later handlers for
                // the same message, and any scanned after a manual registration, are silently
                // ignored. Order follows assembly and type order.
                if (!services.Any(sd => sd.ServiceType == typePair.Value))
                {
                    // A type that handles several messages gets one scoped registration per closed
                    // interface.
                    services.AddScoped(typePair.Value, typePair.Key);
                }
            });
    }

    /// <summary>
    /// Registers all controllers with their interfaces.
    /// </summary>
    /// <param name="services">The service collection to add services to.</param>
    /// <param name="assemblies">Assemblies to scan for controllers. If empty, all loaded assemblies will be scanned.</param>
    /// <returns>The service collection for chaining.</returns>
    /// <remarks>
    /// This method registers all controllers that inherit from ControllerDispatcher
    /// with their respective interfaces.
    /// 
    /// <para>
    /// Usage example:
    /// </para>
    /// <code>
    /// services.AddControllersWithInterfaces();
    /// </code>
    /// </remarks>
    public static IServiceCollection AddControllersWithInterfaces(this IServiceCollection services, params Assembly[] assemblies)
    {
        if (assemblies == null || assemblies.Length == 0)
        {
            assemblies = AppDomain.CurrentDomain.GetAssemblies();
        }

        RegisterControllers(services, assemblies);

        return services;
    }

    /// <summary>
    /// Registers all controllers that inherit from ControllerDispatcher with their interfaces.
    /// </summary>
    /// <param name="services">The service collection to add services to.</param>
    /// <param name="assemblies">Assemblies to scan for controllers.</param>
    private static void RegisterControllers(IServiceCollection services, Assembly[] assemblies)
    {
        // Every non-generic interface of a matching type is mapped to it. There is no duplicate
        // check, so repeated calls add more descriptors, and resolution returns the last one.
        assemblies
            .SelectMany(assembly => GetLoadableTypes(assembly))
            .Where(type => !type.IsAbstract && 
                          !type.IsInterface &&
                          (typeof(ControllerDispatcher).IsAssignableFrom(type) || 
                          HasDispatcherConstructor(type)))
            .SelectMany(type => type.GetInterfaces()
                                    .Select(iface => new KeyValuePair<Type, Type>(type, iface)))
            .Where(pair => !pair.Value.IsGenericType) // Exclude generic interfaces
            .ToList()
            .ForEach(controller => 
            {
                services.AddScoped(controller.Value, controller.Key);
            });
    }

    /// <summary>
    /// When some types fail to load, the ones that did load are still returned instead of skipping
    /// the whole assembly.
    /// </summary>
    private static IEnumerable<Type> GetLoadableTypes(Assembly assembly)
    {
        try
        {
            return assembly.GetTypes();
        }
        catch (ReflectionTypeLoadException ex)
        {
            return ex.Types.Where(t => t is not null)!;
        }
    }

    /// <summary>
    /// Checks if a type has a constructor that accepts IDispatcher as a parameter.
    /// </summary>
    /// <param name="type">The type to check.</param>
    /// <returns>True if the type has a constructor with an IDispatcher parameter; otherwise, false.</returns>
    private static bool HasDispatcherConstructor(Type type)
    {
        // Exact type match only. A parameter typed as DefaultDispatcher or as an interface derived
        // from IDispatcher does not count.
        return type.GetConstructors()
                   .Any(ctor => ctor.GetParameters()
                                    .Any(param => param.ParameterType == typeof(IDispatcher)));
    }

    /// <summary>
    /// Registers all presenters with their interfaces.
    /// </summary>
    /// <param name="services">The service collection to add services to.</param>
    /// <param name="assemblies">Assemblies to scan for presenters. If empty, all loaded assemblies will be scanned.</param>
    /// <returns>The service collection for chaining.</returns>
    /// <remarks>
    /// This method registers all presenters that implement IOutputPort interfaces
    /// with their respective interfaces, so the dispatcher can inject the correct
    /// presenter instance into handlers.
    /// 
    /// <para>
    /// Usage example:
    /// </para>
    /// <code>
    /// services.AddPresenters();
    /// </code>
    /// </remarks>
    public static IServiceCollection AddPresenters(this IServiceCollection services, params Assembly[] assemblies)
    {
        if (assemblies == null || assemblies.Length == 0)
        {
            assemblies = AppDomain.CurrentDomain.GetAssemblies();
        }

        RegisterPresenters(services, assemblies);

        return services;
    }

    /// <summary>
    /// Registers presenter implementation types in the dependency injection container keyed by their
    /// output-port interfaces.
    ///
    /// For generic output port interfaces (e.g., IOutputPort&lt;T&gt;) we register a service descriptor keyed by
    /// the closed output-port interface (e.g., IOutputPort&lt;MyResult&gt;) mapped to the concrete presenter implementation type.
    ///
    /// For non-generic interfaces deriving from IOutputPort&lt;T&gt; (e.g., IOutputPortInt) we register the interface
    /// mapped to the presenter implementation.
    /// </summary>
    private static void RegisterPresenters(IServiceCollection services, Assembly[] assemblies)
    {
        var presenterTypes = assemblies
            .SelectMany(assembly => GetLoadableTypes(assembly))
            .Where(type => !type.IsAbstract && !type.IsInterface)
            .Where(type => type.GetInterfaces()
                              .Any(iface => iface.IsGenericType &&
                                           iface.GetGenericTypeDefinition() == typeof(IOutputPort<>)))
            .ToList();

        var mappings = new List<KeyValuePair<Type, Type>>();

        foreach (var pt in presenterTypes)
        {
            // 1) Register mapping for generic output ports:
            //    service key = IOutputPort<T> (concrete T)
            //    implementation = presenter implementation type
            foreach (var genericIface in pt.GetInterfaces()
                                           .Where(i => i.IsGenericType &&
                                                       i.GetGenericTypeDefinition() == typeof(IOutputPort<>)))
            {
                // A presenter implementing IOutputPort<A> and IOutputPort<B> gets two mappings.
                mappings.Add(new KeyValuePair<Type, Type>(genericIface, pt));
            }

            // 2) Register mapping for non-generic output port interfaces (e.g., IOutputPortInt)
            //    register interface -> presenter type
            foreach (var ifaceNonGeneric in pt.GetInterfaces().Where(i => !i.IsGenericType))
            {
                // if interface (or its interfaces) are IOutputPort<> (non-generic interface derived from it)
                if (ifaceNonGeneric.GetInterfaces().Any(ii => ii.IsGenericType && ii.GetGenericTypeDefinition() == typeof(IOutputPort<>)))
                {
                    // GetInterfaces includes inherited interfaces, so indirect derivation from
                    // IOutputPort<> also qualifies.
                    mappings.Add(new KeyValuePair<Type, Type>(ifaceNonGeneric, pt));
                }
            }
        }

        // register them in container
        mappings
            .ForEach(pair =>
            {
                // Checked against the live collection, so the first presenter seen for a port
                // wins, including over ones added earlier in this loop or registered manually.
                if (!services.Any(sd => sd.ServiceType == pair.Key))
                {
                    services.AddScoped(pair.Key, pair.Value);
                }
            });
    }

    /// <summary>
    /// Registers all Dispatcher services, including command and query dispatchers,
    /// all command and query handlers, and validators from the specified assemblies.
    /// </summary>
    /// <param name="services">The service collection to add services to.</param>
    /// <param name="assemblies">Assemblies to scan for handlers and validators.</param>
    /// <returns>The service collection for chaining.</returns>
    /// <remarks>
    /// This is a convenience method that combines AddDispatcherServices, 
    /// AddHandlersDispatcherServices, and AddValidatorsDispatcherServices for easier registration.
    /// 
    /// <para>
    /// Usage example:
    /// </para>
    /// <code>
    /// services.AddDispatcherAllServices(typeof(MyApp.Controllers.UserController).Assembly);
    /// </code>
    /// </remarks>
    public static IServiceCollection AddDispatcherAllServices(this IServiceCollection services, params Assembly[] assemblies)
    {
        // Presenters and controllers are not included. AddPresenters and
        // AddControllersWithInterfaces must be called separately.
        AddDispatcherServices(services);
        
        if (assemblies != null && assemblies.Length > 0)
        {
            AddHandlersDispatcherServices(services, assemblies);
        }
        else
        {
            // An empty array makes the callee scan all loaded assemblies. A null argument ends up
            // here too.
            AddHandlersDispatcherServices(services, []);
        }
        
        if (assemblies != null && assemblies.Length > 0)
        {
            AddValidatorsDispatcherServices(services, assemblies);
        }
        else
        {
            AddValidatorsDispatcherServices(services, []);
        }
        
        return services;
    }
}
