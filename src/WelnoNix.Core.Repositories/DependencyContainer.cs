/*
 * Registers repository implementations as scoped services by scanning assemblies with reflection.
 * AddRepositories picks the assemblies, falling back to everything loaded in the current app
 * domain. RegisterRepositories then runs a marker-interface pass over those assemblies, followed
 * by two name-based passes over this repositories assembly alone. The name-based passes accept
 * only types that inherit the matching generic base repository, which IsSubclassOfRawGeneric
 * checks by walking the base-class chain.
 */
namespace WelnoNix.Core.Repositories;

using System.Reflection;
using Microsoft.Extensions.DependencyInjection;

public static class DependencyContainer
{
    public static IServiceCollection AddRepositories(this IServiceCollection services, params Assembly[] assemblies)
    {
        // Calling with no arguments gives an empty params array rather than null, so both cases
        // fall back to the assemblies loaded so far; assemblies not yet loaded are not scanned.
        if (assemblies is null || assemblies.Length == 0)
        {
            assemblies = AppDomain.CurrentDomain.GetAssemblies();
        }

        RegisterRepositories(services, assemblies);
        
        return services;
    }

    private static void RegisterRepositories(IServiceCollection services, Assembly[] assemblies)
    {
        // Each concrete type is paired with every interface it implements, and a pair is kept only
        // when that interface itself extends a closed IReadOnlyRepository<> or
        // IWritableRepository<>, so a type implementing just those generic interfaces directly is
        // not registered here.
        assemblies.SelectMany(assembly => assembly.GetTypes())
            .Where(type => !type.IsAbstract && !type.IsInterface)
            .SelectMany(type => type.GetInterfaces(),
                (implementation, iface) => new
                {
                    Implementation = implementation,
                    Interface = iface
                })
            .Where(pair => pair.Interface.GetInterfaces()
                .Any(baseInterface =>
                    baseInterface.IsGenericType &&
                    (baseInterface.GetGenericTypeDefinition() == typeof(Core.Entities.Interfaces.Repository.IReadOnlyRepository<>) ||
                     baseInterface.GetGenericTypeDefinition() == typeof(Core.Entities.Interfaces.Repository.IWritableRepository<>)
                     )
                )
            )
            .ToList()
            .ForEach(repository => services.AddScoped(repository.Interface, repository.Implementation));
        
        AddReadonlyRepositoriesInternal(services, Assembly.GetExecutingAssembly());
        AddWritableRepositoriesInternal(services, Assembly.GetExecutingAssembly());
    }

    private static void AddReadonlyRepositoriesInternal(IServiceCollection services, Assembly assembly)
    {
        var baseRepositoryType = typeof(Repositories.Base.ReadOnlyBaseRepository<>);

        var repositories = assembly.GetTypes()
            .Where(t => !t.IsAbstract && !t.IsInterface)
            .Select(t => new
            {
                Implementation = t,
                Interface = t.GetInterfaces().FirstOrDefault(i => i.Name.EndsWith("ReadonlyRepository") && (i.Namespace?.Contains(".Interfaces") ?? false))
            })
            .Where(x => x.Interface != null && x.Implementation.IsSubclassOfRawGeneric(baseRepositoryType));

        foreach (var repository in repositories)
        {
            services.AddScoped(repository.Interface!, repository.Implementation);
        }
    }
    
    private static void AddWritableRepositoriesInternal(IServiceCollection services, Assembly assembly)
    {
        var baseRepositoryType = typeof(Repositories.Base.WritableBaseRepository<>);

        var repositories = assembly.GetTypes()
            .Where(t => !t.IsAbstract && !t.IsInterface)
            .Select(t => new
            {
                Implementation = t,
                Interface = t.GetInterfaces().FirstOrDefault(i => i.Name.EndsWith("WritableRepository") && (i.Namespace?.Contains(".Interfaces") ?? false))
            })
            .Where(x => x.Interface != null && x.Implementation.IsSubclassOfRawGeneric(baseRepositoryType));

        foreach (var repository in repositories)
        {
            services.AddScoped(repository.Interface!, repository.Implementation);
        }
    }

    /// <summary>
    /// Starts at the type itself and walks BaseType, comparing open generic definitions; a class
    /// deriving from ReadOnlyBaseRepository&lt;Order&gt; reaches
    /// ReadOnlyBaseRepository&lt;Order&gt;, whose definition matches. Implemented interfaces are
    /// not inspected.
    /// </summary>
    private static bool IsSubclassOfRawGeneric(this Type toCheck, Type generic)
    {
        while (toCheck != null && toCheck != typeof(object))
        {
            var cur = toCheck.IsGenericType ? toCheck.GetGenericTypeDefinition() : toCheck;
            if (generic == cur) return true;
            toCheck = toCheck.BaseType!;
        }
        return false;
    }
}
