/*
 * Tests of the global exception handler. Start builds a minimal test-server app with the handler
 * in its pipeline. Each route throws the exception named in the path, and the "/started" route
 * first writes "partial" to the response. The theory checks, for each kind, the status, the
 * application/problem+json type, the section ending of Type, the Title, and InvalidParams where
 * there are any. The facts check that 401 carries a Bearer challenge and no body, that details are
 * hidden when includeDetails is false, and that a response already started still gets its problem.
 */
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.TestHost;
using Microsoft.Extensions.DependencyInjection;
using System.Net;
using System.Text.Json;
using WelnoNix.Core.Entities.Exceptions;
using WelnoNix.Core.GlobalExceptions;
using WelnoNix.Core.GlobalExceptions.Interfaces.Exceptions;
using WelnoNix.Core.Validators.Failures;

namespace WelnoNix.Core.Tests.GlobalExceptions;

public class GlobalExceptionsTests
{
    /// <summary>
    /// Factories rather than instances, so every request throws a fresh exception.
    /// </summary>
    static readonly Dictionary<string, Func<Exception>> Throwers = new()
    {
        ["validation"] = () => new ValidationException([new Failure("Name", "Nombre", "Nombre is required."), new Failure("Name", "Nombre", "Too short")]),
        ["business"] = () => new BusinessException("Regla", "No se puede"),
        ["argument"] = () => new ArgumentException("bad arg"),
        ["argument-null"] = () => new ArgumentNullException("name"),
        ["update"] = () => new UpdateException("falló", ["Product"]),
        ["update-detail"] = () => new UpdateException { Detail = "Registro en uso" },
        ["unauthorized"] = () => new UnauthorizedAccessException("who"),
        ["forbidden"] = () => new ForbiddenException("no"),
        ["notfound"] = () => new NotFoundException("missing"),
        ["general"] = () => new GeneralException("Caído", "detalle"),
        ["cast"] = () => new InvalidCastException("cast"),
        ["other"] = () => new TimeoutException("slow"),
    };

    static async Task<HttpClient> Start(bool includeDetails)
    {
        var builder = WebApplication.CreateBuilder();
        builder.WebHost.UseTestServer();
        builder.Services.AddGlobalExceptionHandler();
        var app = builder.Build();
        // The flag decides whether exception details reach the client; the handler is resolved
        // from the built app's own services.
        app.UseGlobalExceptionHandler(includeDetails, app.Services.GetRequiredService<IWebExceptionHandler>());
        app.MapGet("/{kind}", (string kind) => { throw Throwers[kind](); });
        // Writing "partial" starts the response before the throw, so the handler has to act after
        // the headers have gone out.
        app.MapGet("/started/{kind}", async (HttpContext context, string kind) => { await context.Response.WriteAsync("partial"); throw Throwers[kind](); });
        await app.StartAsync();
        return app.GetTestClient();
    }

    [Theory]
    [InlineData("validation", 400, "6.5.1", null)]
    [InlineData("business", 400, "6.5.1", "Regla")]
    [InlineData("argument", 400, "6.5.1", "Argumento inválido")]
    [InlineData("argument-null", 400, "6.5.1", "Argumento inválido")]
    [InlineData("update", 400, "6.5.1", "Error de actualización.")]
    [InlineData("forbidden", 403, "6.5.3", "Acceso Denegado")]
    [InlineData("notfound", 404, "6.5.4", "El recurso solicitado no fue encontrado")]
    [InlineData("general", 500, "6.6.1", "Caído")]
    [InlineData("cast", 500, "6.6.1", "Error de conversión de tipo")]
    [InlineData("other", 500, "6.6.1", "Ha ocurrido un error: slow")]
    public async Task Each_exception_becomes_its_problem(string kind, int status, string section, string? title)
    {
        var response = await (await Start(true)).GetAsync("/" + kind);

        Assert.Equal(status, (int)response.StatusCode);
        Assert.Equal("application/problem+json", response.Content.Headers.ContentType!.MediaType);
        var problem = JsonDocument.Parse(await response.Content.ReadAsStringAsync()).RootElement;
        // Each status code maps to its own section ending: 6.5.1 for 400, 6.5.3 for 403, 6.5.4 for
        // 404 and 6.6.1 for 500.
        Assert.EndsWith("section-" + section, problem.GetProperty("Type").GetString());
        if (title != null) Assert.Equal(title, problem.GetProperty("Title").GetString());
        if (kind == "validation")
        {
            Assert.Equal(["Nombre is required.", "Too short"],
                problem.GetProperty("InvalidParams").GetProperty("Name").EnumerateArray().Select(e => e.GetString()));
        }
        if (kind == "update")
        {
            // UpdateException's entity names appear as the "Entities" list under InvalidParams.
            Assert.Equal("Product", problem.GetProperty("InvalidParams").GetProperty("Entities")[0].GetString());
        }
    }

    [Fact]
    public async Task Unauthorized_has_a_bearer_challenge_and_no_body_and_details_can_be_hidden()
    {
        var client = await Start(false);

        var unauthorized = await client.GetAsync("/unauthorized");
        Assert.Equal(HttpStatusCode.Unauthorized, unauthorized.StatusCode);
        Assert.Equal("Bearer", unauthorized.Headers.WwwAuthenticate.ToString());
        Assert.Empty(await unauthorized.Content.ReadAsStringAsync());

        var hidden = JsonDocument.Parse(await (await client.GetAsync("/notfound")).Content.ReadAsStringAsync()).RootElement;
        // With details hidden, Detail is replaced by a fixed text.
        Assert.Equal("Consulte al administrador", hidden.GetProperty("Detail").GetString());
        var other = JsonDocument.Parse(await (await client.GetAsync("/other")).Content.ReadAsStringAsync()).RootElement;
        // Hidden details also change the title of unexpected exceptions: with details on, the
        // theory gets "Ha ocurrido un error: slow".
        Assert.Equal("Ha ocurrido un error al procesar la respuesta.", other.GetProperty("Title").GetString());
    }

    [Fact]
    public async Task An_update_keeps_its_own_detail_and_a_started_response_still_gets_its_problem()
    {
        var client = await Start(true);

        var update = JsonDocument.Parse(await (await client.GetAsync("/update-detail")).Content.ReadAsStringAsync()).RootElement;
        // A Detail set on the UpdateException itself is passed through as is.
        Assert.Equal("Registro en uso", update.GetProperty("Detail").GetString());

        var started = await client.GetAsync("/started/notfound");
        // The body is the text already written followed by the problem JSON, so it starts with
        // "partial{".
        Assert.StartsWith("partial{", await started.Content.ReadAsStringAsync());
    }
}
