/*
 * Registers EF Core data contexts and a current-user service in a dependency-injection service
 * collection. Each of the four context methods first calls AddCurrentUserService and then
 * registers the context in one of two ways. It either uses a caller-supplied options callback, or
 * it uses SQL Server with a named connection string from configuration plus the shared settings
 * from BbContextHelper.ConfigurationEFCore. Every method returns the same collection so calls can
 * be chained.
 */
using WelnoNix.Core.Contexts.Base;
using WelnoNix.Core.Contexts.Common.Helpers;
using WelnoNix.Core.Contexts.Services;
using WelnoNix.Core.Entities.Interfaces.CurrentUser;
using Microsoft.AspNetCore.Identity;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;

namespace WelnoNix.Core.Contexts
{
    public static class DependencyContainer
    {
        public static IServiceCollection AddDataContexts<TContext>(
            this IServiceCollection services,
            Action<DbContextOptionsBuilder> configureDbContext,
            ICurrentUserService currentUserService = default)
            where TContext : BaseContexts
        {
            services.AddCurrentUserService(currentUserService);
            services.AddDbContext<TContext>(configureDbContext);

            return services;
        }

        
        /// <summary>
        /// Looks up the connection string by name and configures SQL Server itself, instead of
        /// taking an options callback.
        /// </summary>
        public static IServiceCollection AddDataContexts<TContext>(
            this IServiceCollection services,
            IConfiguration configuration,
            string connectionStringName,
            ICurrentUserService currentUserService = default)
            where TContext : BaseContexts
        {
            services.AddCurrentUserService(currentUserService);

            // A missing connection string throws InvalidOperationException at registration time,
            // so misconfiguration fails at startup. By then AddCurrentUserService has already run.
            var connectionString = configuration.GetConnectionString(connectionStringName)
                ?? throw new InvalidOperationException($"No se encontró la cadena de conexión '{connectionStringName}'.");

            services.AddDbContext<TContext>(options =>
                options.UseSqlServer(connectionString, BbContextHelper.ConfigurationEFCore()));

            return services;
        }

        /// <summary>
        /// Identity variant. The constraints require the context to derive from
        /// BaseIdentityContexts built on the same user and role types passed here.
        /// </summary>
        public static IServiceCollection AddIdentityDataContexts<TContext, TUser, TRole>(
            this IServiceCollection services,
            Action<DbContextOptionsBuilder> configureDbContext,
            ICurrentUserService currentUserService = default)
            where TContext : BaseIdentityContexts<TUser, TRole>
            where TUser : IdentityUser
            where TRole : IdentityRole
        {
            services.AddCurrentUserService(currentUserService);
            services.AddDbContext<TContext>(configureDbContext);

            return services;
        }

        public static IServiceCollection AddIdentityDataContexts<TContext, TUser, TRole>(
            this IServiceCollection services,
            IConfiguration configuration,
            string connectionStringName,
            ICurrentUserService currentUserService = default)
            where TContext : BaseIdentityContexts<TUser, TRole>
            where TUser : IdentityUser
            where TRole : IdentityRole
        {
            services.AddCurrentUserService(currentUserService);

            var connectionString = configuration.GetConnectionString(connectionStringName)
                ?? throw new InvalidOperationException($"No se encontró la cadena de conexión '{connectionStringName}'.");

            services.AddDbContext<TContext>(options =>
                options.UseSqlServer(connectionString, BbContextHelper.ConfigurationEFCore()));

            return services;
        }

        /// <summary>
        /// A caller-given instance takes priority over the HTTP-based default, because the default
        /// is only tried after the instance is added.
        /// </summary>
        public static IServiceCollection AddCurrentUserService(this IServiceCollection services, ICurrentUserService currentUserService = default)
        {
            if (currentUserService != null)
            {                              
                // The parameter's static type is ICurrentUserService, so the instance is
                // registered under that interface. That makes the TryAddScoped below skip the
                // default.
                services.AddSingleton(currentUserService);
            }

            // CurrentUserService takes IHttpContextAccessor in its constructor, so the accessor
            // must be registered for the default to resolve.
            services.AddHttpContextAccessor();
            // TryAdd leaves any existing ICurrentUserService registration in place. Calling
            // several Add methods therefore registers the default only once.
            services.TryAddScoped<ICurrentUserService, CurrentUserService>();

            return services;
        }
    }
}
