/*
 * Registers the mapper as a singleton. When assemblies are passed, it also registers an
 * IStartupProfiles singleton whose factory runs on first resolution: it creates each non-abstract
 * MappingProfile type found in those assemblies and lets it configure a ProfileRegistry built over
 * the container's IMapperService. Profiles are therefore loaded only once something resolves
 * IStartupProfiles, and the returned marker holds no data.
 */
using System.Linq;
using System.Reflection;
using WelnoNix.Core.Mapper.Interfaces;
using WelnoNix.Core.Mapper.Profile;
using WelnoNix.Core.Mapper.Services;
using Microsoft.Extensions.DependencyInjection;

namespace WelnoNix.Core.Mapper;

public static class DependencyContainer
{
    public static IServiceCollection AddCoreMapper(this IServiceCollection services, params Assembly[] assembliesToScan)
    {
        // Register the core mapper service
        services.AddSingleton<IMapperService, MapperService>();
        // Auto-register mapping profiles if assemblies are provided
        if (assembliesToScan != null && assembliesToScan.Length > 0)
        {
            // Register a startup service that will load all profiles
            services.AddSingleton<IStartupProfiles>(provider =>
            {
                var mapperService = provider.GetRequiredService<IMapperService>();
                var registry = new ProfileRegistry(mapperService);

                foreach (var assembly in assembliesToScan)
                {
                    var profileTypes = assembly.GetTypes()
                        .Where(type => typeof(MappingProfile).IsAssignableFrom(type) && !type.IsAbstract);

                    foreach (var profileType in profileTypes)
                    {
                        // CreateInstance needs a parameterless constructor and throws for a
                        // profile type without one, which aborts the whole factory.
                        if (Activator.CreateInstance(profileType) is MappingProfile profileInstance)
                        {
                            profileInstance.Configure(registry);
                        }
                    }
                }

                return new StartupProfilesLoaded();
            });
        }

        return services;
    }
}
