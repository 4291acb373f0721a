/*
 * Registers Razor Pages and MVC with ValidationFilters added as a global filter, so it runs for
 * every MVC action.
 */
using Microsoft.Extensions.DependencyInjection;
using WelnoNix.Core.OpenApi.Filters;

namespace WelnoNix.Core.OpenApi.Middlewares;

public static class GlobalFiltersMiddleware
{
    public static IServiceCollection AddGlobalFilters(this IServiceCollection services)
    {
        services.AddRazorPages();
        services.AddMvc(options => options.Filters.Add<ValidationFilters>());
        return services;
    }
}
