// Stand-in for the company's security API, which can't be had here: a SignalR hub "AccessHub" that keeps the
// access catalogue each service notifies and answers access checks from the grants in appsettings.json.
namespace WelnoNix.Core.Stubs.SecurityApi;

public static class Program
{
    public static void Main(string[] args) => Build(args).Run();

    public static WebApplication Build(string[] args)
    {
        var builder = WebApplication.CreateBuilder(args);
        builder.Services.AddSignalR();
        builder.Services.AddSingleton<AccessCatalogue>();

        var app = builder.Build();
        app.MapHub<AccessHub>("/AccessHub");
        return app;
    }
}
