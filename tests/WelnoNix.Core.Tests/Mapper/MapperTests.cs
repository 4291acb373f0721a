/*
 * Tests of the core mapper, which is registered by scanning this assembly for profiles. Pairs of
 * classes map by matching property names, including nested objects, collections and a flattened
 * Supplier.Address.City into City. ProductProfile adds a two-way Price/PriceText converter and a
 * Name/Title map, and InvoiceProfile adds one-way value conversions. The tests cover both
 * directions, arrays and sets, values that cannot be converted, mapping into existing objects,
 * async and uncached mapping, and null input.
 */
using Microsoft.Extensions.DependencyInjection;
using System.Globalization;
using WelnoNix.Core.Mapper;
using WelnoNix.Core.Mapper.Interfaces;
using WelnoNix.Core.Mapper.Profile;

namespace WelnoNix.Core.Tests.Mapper;

public class Address { public string City { get; set; } = ""; }
public class Supplier { public string Name { get; set; } = ""; public Address? Address { get; set; } }
public class SupplierDto { public string Name { get; set; } = ""; }
public class Part { public string Sku { get; set; } = ""; public int Units { get; set; } }
public class PartDto { public string Sku { get; set; } = ""; public string Units { get; set; } = ""; }

public class Product
{
    public int Id { get; set; }
    public string Name { get; set; } = "";
    public decimal Price { get; set; }
    public Supplier? Supplier { get; set; }
    public List<Part> Parts { get; set; } = [];
}

public class ProductDto
{
    public string Id { get; set; } = "";
    public string Title { get; set; } = "";
    public string PriceText { get; set; } = "";
    public SupplierDto? Supplier { get; set; }
    /// <summary>
    /// Filled from Supplier.Address.City; the test expects "Cali" from the sample.
    /// </summary>
    public string? City { get; set; }
    public List<PartDto> Parts { get; set; } = [];
}

public class ProductProfile : MappingProfile
{
    public override void Configure(IProfileRegistry registry)
    {
        // The first function runs from Product to ProductDto and the second back: 12.5m becomes
        // "12.50", and "99.90" becomes 99.90m, both in the invariant culture.
        registry.AddConverter<Product, ProductDto>(p => p.Price, d => d.PriceText,
            v => ((decimal)v).ToString("0.00", CultureInfo.InvariantCulture),
            v => decimal.Parse((string)v, CultureInfo.InvariantCulture));
        // The reverse test shows this name pair also works back, from Title to Name.
        registry.AddMaps<Product, ProductDto>((p => p.Name, d => d.Title));
    }
}

/// <summary>
/// Each collection is of a different kind from its counterpart in CrateDto, Count goes from string
/// to int?, and Weight from int? to int.
/// </summary>
public class Crate
{
    public Part[] Parts { get; set; } = [];
    public List<Part> Items { get; set; } = [];
    public List<Part> Loose { get; set; } = [];
    public string? Count { get; set; }
    public int? Weight { get; set; }
}

public class CrateDto
{
    public List<PartDto> Parts { get; set; } = [];
    public PartDto[] Items { get; set; } = [];
    public HashSet<PartDto> Loose { get; set; } = [];
    public int? Count { get; set; }
    public int Weight { get; set; }
}

public class Invoice { public string Code { get; set; } = ""; public decimal Total { get; set; } }
public class InvoiceDto { public string Code { get; set; } = ""; public string TotalText { get; set; } = ""; }

public class InvoiceProfile : MappingProfile
{
    public override void Configure(IProfileRegistry registry)
        => registry.AddMaps<Invoice, InvoiceDto>(
            (i => i.Code, d => d.Code, v => ((string)v!).ToUpper()),
            (i => i.Total, d => d.TotalText, v => ((decimal)v!).ToString("0.00", CultureInfo.InvariantCulture)));
}

public class MapperTests
{
    static IMapperService Mapper()
    {
        var provider = new ServiceCollection().AddCoreMapper(typeof(MapperTests).Assembly).BuildServiceProvider();
        // IStartupProfiles is resolved before IMapperService, and each test gets its own provider.
        provider.GetRequiredService<IStartupProfiles>();
        return provider.GetRequiredService<IMapperService>();
    }

    static Product Sample() => new()
    {
        Id = 7, Name = "Desk", Price = 12.5m,
        Supplier = new() { Name = "Acme", Address = new() { City = "Cali" } },
        Parts = [new() { Sku = "P1", Units = 2 }, new() { Sku = "P2", Units = 3 }],
    };

    [Fact]
    public void Maps_names_nested_flattened_collections_conversions_and_scoped_converters()
    {
        var dto = Mapper().Map<Product, ProductDto>(Sample())!;

        // Id goes from int 7 to string "7" by name alone, and Name arrives in Title through the
        // profile.
        Assert.Equal("7", dto.Id);
        Assert.Equal("Desk", dto.Title);
        Assert.Equal("12.50", dto.PriceText);
        Assert.Equal("Acme", dto.Supplier!.Name);
        Assert.Equal("Cali", dto.City);
        Assert.Equal(["P1:2", "P2:3"], dto.Parts.Select(p => $"{p.Sku}:{p.Units}"));
    }

    [Fact]
    public void Reverse_maps_bring_the_dto_back()
    {
        var mapper = Mapper();
        var dto = mapper.Map<Product, ProductDto>(Sample())!;
        // The DTO is changed before the reverse map, which shows the converter and the name pair
        // are applied backwards.
        dto.PriceText = "99.90";
        dto.Title = "Table";

        var product = mapper.Map<ProductDto, Product>(dto)!;

        Assert.Equal(99.90m, product.Price);
        Assert.Equal("Table", product.Name);
        // "7" is converted back to int 7, and the parts' Units come back from their strings.
        Assert.Equal(7, product.Id);
        Assert.Equal([2, 3], product.Parts.Select(p => p.Units));
    }

    [Fact]
    public void AddMaps_converters_apply_from_source_to_destination()
    {
        var mapper = Mapper();
        var dto = mapper.Map<Invoice, InvoiceDto>(new Invoice { Code = "ab-1", Total = 4.5m })!;
        Assert.Equal(("AB-1", "4.50"), (dto.Code, dto.TotalText));
        Assert.Equal("ab-1", mapper.Map<InvoiceDto, Invoice>(new InvoiceDto { Code = "ab-1", TotalText = "4.50" })!.Code);
    }

    [Fact]
    public void Arrays_and_sets_map_element_wise_and_loose_values_do_not_break_the_map()
    {
        var mapper = Mapper();
        // Count "abc" is not a number, so it maps to null without throwing, while "12" becomes 12.
        // Weight stays null.
        var crate = new Crate { Parts = [new() { Sku = "A" }], Items = [new() { Sku = "B" }], Loose = [new() { Sku = "C" }], Count = "abc" };

        var dto = mapper.Map<Crate, CrateDto>(crate)!;
        Assert.Equal(["A", "B", "C"], dto.Parts.Concat(dto.Items).Concat(dto.Loose).Select(p => p.Sku));
        Assert.Null(dto.Count);
        Assert.Equal(12, mapper.Map<Crate, CrateDto>(new Crate { Count = "12" })!.Count);

        var existing = new CrateDto { Weight = 5 };
        // Mapping into an existing object overwrites every mapped member: the null Weight lands as
        // 0 over the 5 that was there.
        mapper.Map(crate, existing);
        Assert.Equal(["A", "B", "C"], existing.Parts.Concat(existing.Items).Concat(existing.Loose).Select(p => p.Sku));
        Assert.Equal(0, existing.Weight);
        // A bare list maps straight into a set of DTOs.
        Assert.Equal(["B"], mapper.Map<List<Part>, HashSet<PartDto>>(crate.Items)!.Select(p => p.Sku));
    }

    [Fact]
    public async Task Maps_into_an_existing_object_async_and_without_cache()
    {
        var mapper = Mapper();
        var existing = new SupplierDto { Name = "old" };
        // Mapping into an existing object returns that same instance.
        Assert.Same(existing, mapper.Map(new Supplier { Name = "new" }, existing));
        Assert.Equal("new", existing.Name);

        var viaAsync = await mapper.MapAsync<Product, ProductDto>(Sample());
        var viaNoCache = mapper.MapWithOutCache<Product, ProductDto>(Sample());
        Assert.Equal("12.50", viaAsync.PriceText);
        Assert.Equal("Desk", viaNoCache.Title);
        Assert.Equal(2, mapper.MapWithOutCache<List<Part>, List<PartDto>>(Sample().Parts).Count);
        // A null source gives a null result rather than an exception.
        Assert.Null(await mapper.MapAsync<Product, ProductDto>(null!));
    }
}
