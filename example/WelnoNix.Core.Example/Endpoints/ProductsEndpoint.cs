/*
 * Maps the product routes: POST, GET and DELETE share one group whose route, version set and
 * parent come from ConfigureEndpoint, each handler passes its command or query to IDispatcher, and
 * WithSecurityOperation attaches a permission policy and an OpenAPI operation to each route.
 */
using Microsoft.AspNetCore.Http.HttpResults;
using Swashbuckle.AspNetCore.Annotations;
using WelnoNix.Core.Dispatcher.Interfaces.Dispatchers;
using WelnoNix.Core.Entities.Paginations;
using WelnoNix.Core.Example.Domain;
using WelnoNix.Core.Example.UseCases;
using WelnoNix.Core.OpenApi.ValueObject.Settings;
using WelnoNix.Core.Security.Bases;
using WelnoNix.Core.Security.Extensions;

namespace WelnoNix.Core.Example.Endpoints;

/// <summary>The product endpoints, found and mapped by UseRegisterEndpoints.</summary>
public static class ProductsEndpoint
{
    public static IEndpointRouteBuilder MapProducts(IEndpointRouteBuilder app, ApplicationSetting setting)
    {
        // A missing setting.Id is passed on as an empty string.
        var (versionSet, route, parent) = app.ConfigureEndpoint(typeof(ProductsEndpoint), setting.Id ?? "", "Productos", "Products", 1.0, "Productos");
        var group = app.MapGroup(route);

        group.MapPost("", async Task<Created<ProductDto>> (CreateProductCommand command, IDispatcher dispatcher) =>
            {
                var product = await dispatcher.Send(command);
                // The Location path is a fixed literal that does not use route, so an id of abc
                // gives /Products/v1/abc whatever the group route is.
                return TypedResults.Created($"/Products/v1/{product.Id}", product);
            })
            .WithSecurityOperation(parent, versionSet, "CreateProduct", new SwaggerOperationAttribute("Crear", "Crea un producto"), false, policies: ["Products.Create"]);

        // AsParameters binds the PaginationFromQuery members from the query string, and the
        // dispatcher's result is returned unchanged.
        group.MapGet("", async ([AsParameters] PaginationFromQuery pagination, IDispatcher dispatcher) => await dispatcher.Send(new ListProductsQuery(pagination)))
            .WithSecurityOperation(parent, versionSet, "ListProducts", new SwaggerOperationAttribute("Listar", "Lista los productos por páginas"), false, policies: ["Products.List"]);

        group.MapDelete("/{id}", async (string id, IDispatcher dispatcher) =>
            {
                await dispatcher.Send(new DeleteProductCommand(id));
                // The reply is 204 with no body once Send completes.
                return Results.NoContent();
            })
            .WithSecurityOperation(parent, versionSet, "DeleteProduct", new SwaggerOperationAttribute("Eliminar", "Elimina un producto"), false, policies: ["Products.Delete"]);

        return app;
    }
}
