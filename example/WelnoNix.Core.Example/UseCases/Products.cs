/*
 * Product use cases over a repository, mapper and event hub. Create stores a product, saves it,
 * raises ProductCreated and returns the mapped ProductDto. List filters one page by a trimmed
 * search term, maps its records and keeps the paging figures. Delete finds the product by id and
 * removes it. The validator holds the create command's rules, and the profile maps Product to
 * ProductDto. ProductCreatedHandler logs the id and name of each ProductCreated it is handed.
 */
using Microsoft.Extensions.Logging;
using WelnoNix.Core.Dispatcher.Interfaces.Commands;
using WelnoNix.Core.Dispatcher.Interfaces.Queries;
using WelnoNix.Core.Entities.Exceptions;
using WelnoNix.Core.Entities.Interfaces.Events;
using WelnoNix.Core.Entities.Paginations;
using WelnoNix.Core.Example.Data;
using WelnoNix.Core.Example.Domain;
using WelnoNix.Core.Mapper.Interfaces;
using WelnoNix.Core.Mapper.Profile;
using WelnoNix.Core.Validators.Abstractions;
using WelnoNix.Core.Validators.Interfaces;

namespace WelnoNix.Core.Example.UseCases;

public class CreateProductCommand : ICommand<ProductDto>
{
    public string Name { get; set; } = "";
    public decimal Price { get; set; }
    public string Category { get; set; } = "";
}

public record ListProductsQuery(PaginationFromQuery Pagination) : IQuery<PaginatedList<ProductDto>>;

public record DeleteProductCommand(string Id) : ICommand<bool>;

public class CreateProductValidator : ValidatorFor<CreateProductCommand>
{
    public CreateProductValidator(IValidationService<CreateProductCommand> service) : base(service)
    {
        AddRuleFor(c => c.Name, "Nombre").WithEmpty().WithMaxLength(60);
        // The check is strictly greater than zero: a price of 0 fails and 0.01 passes.
        AddRuleFor(c => c.Price, "Precio").GreaterThan(0m);
        AddRuleFor(c => c.Category, "Categoría").WithEmpty().WithMaxLength(30);
    }
}

public class ProductProfile : MappingProfile
{
    /// <summary>
    /// Product.Created and ProductDto.CreatedAt are paired explicitly because their names differ.
    /// </summary>
    public override void Configure(IProfileRegistry registry)
        => registry.AddMaps<Product, ProductDto>((p => p.Created, d => d.CreatedAt));
}

public class CreateProductHandler(IProductRepository products, IMapperService mapper, IDomainEventHub<ProductCreated> events)
    : ICommandHandler<CreateProductCommand, ProductDto>
{
    public async Task<ProductDto> Handle(CreateProductCommand command, CancellationToken cancellationToken = default)
    {
        // The event and the returned DTO are both read from the instance AddAsync returns, after
        // SaveChangesAsync has run.
        var product = await products.AddAsync(new Product { Name = command.Name, Price = command.Price, Category = command.Category });
        await products.SaveChangesAsync();
        // The event is raised only after the save returns, so an exception while saving raises no
        // event.
        await events.Raise(new ProductCreated(product.Id, product.Name));
        return mapper.Map<Product, ProductDto>(product);
    }
}

public class ListProductsHandler(IProductRepository products, IMapperService mapper) : IQueryHandler<ListProductsQuery, PaginatedList<ProductDto>>
{
    public async Task<PaginatedList<ProductDto>> Handle(ListProductsQuery query, CancellationToken cancellationToken = default)
    {
        // A null or blank term becomes "", which the predicate treats as no filter. For example, "
        // lamp " becomes "lamp" and matches names or categories containing it.
        var term = query.Pagination.SearchTerm?.Trim() ?? "";
        // Tracking is off because the entities are only read and mapped.
        var page = await products.GetAsync(query.Pagination, p => term == "" || p.Name.Contains(term) || p.Category.Contains(term),
            c => c.EnableTracking(false), cancellationToken);
        var records = mapper.Map<List<Product>, List<ProductDto>>(page.Records.ToList())!;
        // Cant, TotalPages, Page and RecordsPerPage are copied from the repository page, so only
        // Records changes type.
        return new PaginatedList<ProductDto>(records.AsQueryable(), page.Cant, page.TotalPages, page.Page, page.RecordsPerPage);
    }
}

public class DeleteProductHandler(IProductRepository products) : ICommandHandler<DeleteProductCommand, bool>
{
    public async Task<bool> Handle(DeleteProductCommand command, CancellationToken cancellationToken = default)
    {
        // A missing id throws NotFoundException instead of returning false, so this handler only
        // ever returns true.
        var product = await products.FindAsync(p => p.Id == command.Id) ?? throw new NotFoundException($"No existe el producto {command.Id}.");
        await products.RemoveAsync(product);
        await products.SaveChangesAsync();
        return true;
    }
}

public class ProductCreatedHandler(ILogger<ProductCreatedHandler> logger) : IDomainEventHandler<ProductCreated>
{
    public ValueTask Handle(ProductCreated eventTypeInstance)
    {
        logger.LogInformation("Producto creado: {ProductId} {Name}", eventTypeInstance.ProductId, eventTypeInstance.Name);
        return ValueTask.CompletedTask;
    }
}
