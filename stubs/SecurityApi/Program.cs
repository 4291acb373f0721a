// Stand-in for the company's security API, which can't be had here: a SignalR hub "AccessHub" that keeps the
// access catalogue each service notifies and answers access checks from the grants in appsettings.json.
// It also stands in for the company's sign-in: POST /token signs a JWT (see Tokens.cs).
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
        app.MapPost("/token", (TokenRequest request, IConfiguration configuration) => Tokens.Sign(request, configuration));
        return app;
    }
}
