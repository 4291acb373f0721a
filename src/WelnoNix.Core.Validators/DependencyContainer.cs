using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;
using System.Reflection;
namespace WelnoNix.Core.Validators;

public static class DependencyContainer
{
    /// <summary>
    /// Registers the generic validation service and all IValidator<T> implementations as Scoped services,
    /// scanning the provided assemblies together with the loaded, calling and entry assemblies.
    /// </summary>
    public static IServiceCollection AddValidators(this IServiceCollection services, params Assembly[] assemblies)
    {
        // Build candidate assemblies: explicit parameters first, then all loaded app assemblies,
        // then calling/entry assemblies (best-effort). We filter to remove framework/test libs.
        List<Assembly> candidates = new();

        // Explicit assemblies go first so their validators are registered first and win the TryAdd
        // calls below.
        if (assemblies is not null && assemblies.Length > 0)
        {
            candidates.AddRange(assemblies);
        }

        // Include all currently loaded assemblies in the app domain
        candidates.AddRange(AppDomain.CurrentDomain.GetAssemblies());

        // Best-effort: include calling and entry assemblies if available
        try
        {
            // This is the assembly that called AddValidators; the name filter below can still drop
            // it.
            Assembly? calling = Assembly.GetCallingAssembly();
            if (calling is not null && !candidates.Contains(calling))
                candidates.Add(calling);
        }
        catch
        {
            // ignore when calling assembly cannot be determined in some hosting models
        }

        try
        {
            Assembly? entry = Assembly.GetEntryAssembly();
            if (entry is not null && !candidates.Contains(entry))
                candidates.Add(entry);
        }
        catch
        {
            // ignore when entry assembly cannot be determined in some hosting models
        }

        // Filter duplicates and framework/test assemblies
        var scanAssemblies = candidates
            .Where(a => a is not null)
            .Distinct()
            .Where(a => IsCandidateAssembly(a))
            .ToArray();

        // The scan follows scanAssemblies order, so the first assembly providing a validator for a
        // type decides its registration.
        RegisterValidators(services, scanAssemblies);

        return services;
    }

    private static void RegisterValidators(IServiceCollection services, Assembly[] assemblies)
    {

        // TryAdd keeps any earlier IValidationService<> registration, and a repeated AddValidators
        // call adds no duplicate.
        services.TryAddScoped(
            typeof(Interfaces.IValidationService<>),
            typeof(Services.ValidationService<>));

        //Descobrir e registrar implementações de IValidator<T>
        foreach (Assembly assembly in assemblies)
        {
            Type[] types;
            try
            {
                types = assembly.GetTypes();
            }
            catch (ReflectionTypeLoadException ex)
            {
                // Keep the types that did load; the ones that failed come back as null and are
                // dropped.
                types = ex.Types.Where(t => t is not null).ToArray()!;
            }
            catch
            {
                // Skip assemblies we cannot read types from
                continue;
            }

            foreach (Type type in types.Where(t => t is not null && !t.IsAbstract && !t.IsInterface))
            {
                // Skips compiler-made types such as closure and iterator classes.
                if (type.IsDefined(typeof(System.Runtime.CompilerServices.CompilerGeneratedAttribute), inherit: false))
                    continue;

                var validatorInterfaces = type.GetInterfaces()
                    .Where(i => i.IsGenericType && i.GetGenericTypeDefinition() == typeof(Interfaces.IValidator<>));

                foreach (Type validatorInterface in validatorInterfaces)
                {
                    // ValidationService<> is never registered as an IValidator<>.
                    if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(Services.ValidationService<>))
                        continue;
                    if (type == typeof(Services.ValidationService<>))
                        continue;
                    // Only the first implementation found for each IValidator<X> is registered;
                    // later ones are ignored.
                    services.TryAddScoped(validatorInterface, type);
                }
            }
        }
    }

    private static bool IsCandidateAssembly(Assembly? a)
    {
        if (a is null)
            return false;

        // Skip dynamic or in-memory assemblies (e.g., some mocking frameworks or test helpers)
        if (a.IsDynamic)
            return false;

        var name = a.GetName().Name;
        if (string.IsNullOrEmpty(name))
            return false;

        // Skip common framework and test assemblies that don't contain application validators
        var skipPrefixes = new[] {
            "System", "Microsoft", "netstandard", "mscorlib", "Newtonsoft", "xunit", "nunit", "MSTest", "TestHost"
        };

        foreach (var pref in skipPrefixes)
        {
            // The match is a case-insensitive prefix, so any application assembly whose name
            // starts with one of these is skipped too.
            if (name.StartsWith(pref, StringComparison.OrdinalIgnoreCase))
                return false;
        }

        // Additional heuristics: skip assemblies that look like test helper or mocking libraries
        if (name.StartsWith("Castle", StringComparison.OrdinalIgnoreCase) ||
            name.StartsWith("Moq", StringComparison.OrdinalIgnoreCase) ||
            name.Equals("DynamicProxyGenAssembly2", StringComparison.OrdinalIgnoreCase))
        {
            return false;
        }

        return true;
    }
}
