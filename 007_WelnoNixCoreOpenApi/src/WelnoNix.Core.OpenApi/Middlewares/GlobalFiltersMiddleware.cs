using Microsoft.Extensions.DependencyInjection;

namespace WelnoNix.Core.OpenApi.Middlewares;

public static class GlobalFiltersMiddleware
{
    public static IServiceCollection AddGlobalFilters(this IServiceCollection services)
    {
        services.AddRazorPages();
        services.AddMvc();
        return services;
    }
}
