using Microsoft.Extensions.DependencyInjection;
using System.Globalization;
using System.Linq.Expressions;
using System.Transactions;
using WelnoNix.Core.Entities.Abstractions;
using WelnoNix.Core.Entities.Extensions;
using WelnoNix.Core.Entities.Interfaces.Events;
using WelnoNix.Core.Entities.Interfaces.Repository;
using WelnoNix.Core.Entities.Interfaces.Version;
using WelnoNix.Core.Entities.Localizations.Utilities;
using WelnoNix.Core.Entities.Paginations;
using WelnoNix.Core.Entities.Utilities;

namespace WelnoNix.Core.Tests.Entities;

public class Tag { public string Name { get; set; } = ""; }

public class Item
{
    public string Id { get; set; } = "";
    public string Name { get; set; } = "";
    public string? Code { get; set; }
    public int Stock { get; set; }
    public int? Shelf { get; set; }
    public Item? Parent { get; set; }
    public List<Tag> Tags { get; set; } = [];
    public List<string> Labels { get; set; } = [];
    public Guid Key { get; set; }
    public DayOfWeek? Day { get; set; }
}

public record ItemCreated(string Name) : IDomainEvent;

public class ItemCreatedLog
{
    public List<string> Seen { get; } = [];
}

public class ItemCreatedFirstHandler(ItemCreatedLog log) : IDomainEventHandler<ItemCreated>
{
    public ValueTask Handle(ItemCreated eventTypeInstance) { log.Seen.Add("first:" + eventTypeInstance.Name); return ValueTask.CompletedTask; }
}

public class ItemCreatedSecondHandler(ItemCreatedLog log) : IDomainEventHandler<ItemCreated>
{
    public ValueTask Handle(ItemCreated eventTypeInstance) { log.Seen.Add("second:" + eventTypeInstance.Name); return ValueTask.CompletedTask; }
}

public class InStock : Specification<Item>
{
    public override Expression<Func<Item, bool>> ConditionExpression => item => item.Stock > 0;
}

public class EntitiesTests
{
    /// <summary>
    /// Banana has no Shelf, Key or Day, and only Carrot has a Parent; the filter tests rely on
    /// these gaps.
    /// </summary>
    static IQueryable<Item> Items() => new List<Item>
    {
        new() { Id = "1", Name = "Apple", Code = "A1", Stock = 3, Shelf = 1, Tags = [new() { Name = "fruit" }], Labels = ["ripe"], Key = Guid.Parse("0195f3a2-0000-7000-8000-000000000001"), Day = DayOfWeek.Monday },
        new() { Id = "2", Name = "Banana", Code = "B2", Stock = 0, Tags = [new() { Name = "fruit" }, new() { Name = "yellow" }] },
        new() { Id = "3", Name = "Carrot", Code = "C3", Stock = 7, Shelf = 4, Parent = new() { Name = "Veg" } },
    }.AsQueryable();

    [Fact]
    public void Pagination_parses_filter_and_sort_json_and_bounds_records_per_page()
    {
        var pagination = new PaginationFromQuery
        {
            Filter = "[{\"Property\":\"Name\",\"Operator\":\"contains\",\"Value\":\"an\"}]",
            Sort = "[{\"Property\":\"Stock\",\"Descending\":true}]",
            RecordsPerPage = 10,
        };
        Assert.Equal("Name", pagination.FilterFromQuery!.Single().Property);
        Assert.True(pagination.SortFromQuery!.Single().Descending);
        Assert.Equal(10, pagination.RecordsPerPage);

        // A value over the cap is not clamped: 3001 resets to 5.
        pagination.RecordsPerPage = 3001;
        Assert.Equal(5, pagination.RecordsPerPage);
        // An empty filter string gives null, not an empty list.
        pagination.Filter = "";
        Assert.Null(pagination.FilterFromQuery);
        // Malformed JSON is refused with FormatException as soon as it is assigned.
        Assert.Throws<FormatException>(() => pagination.Filter = "{not json");
        Assert.Throws<FormatException>(() => pagination.Sort = "[1,2");
    }

    [Fact]
    public void Query_extensions_filter_sort_and_search()
    {
        var pagination = new PaginationFromQuery
        {
            Filter = "[{\"Property\":\"Stock\",\"Operator\":\">\",\"Value\":\"0\"}]",
            Sort = "[{\"Property\":\"Name\",\"Descending\":true}]",
        };
        // Stock > 0 drops Banana (0); Name descending then gives Carrot, Apple.
        var names = Items().ApplyFilterIfIsNotNull(pagination).ApplyOrderIfIsNotNull(pagination).Select(i => i.Name);
        Assert.Equal(["Carrot", "Apple"], names);

        // Stock ascending is 0, 3, 7.
        var byParent = Items().OrderByDynamic([new SortFromQuery { Property = "Stock", Descending = false }])!;
        Assert.Equal(["Banana", "Apple", "Carrot"], byParent.Select(i => i.Name));

        // Only Banana's Name holds "nan". With no property list nothing is filtered, so all 3
        // remain.
        Assert.Equal(["Banana"], Items().ApplySearch("nan", ["Name", "Code"]).Select(i => i.Name));
        Assert.Equal(3, Items().ApplySearch("nan").Count());
    }

    [Fact]
    public void ApplyFilters_combines_or_and_paths_and_collections()
    {
        // "||" matches if any listed property matches. The comparison ignores case, so "c3" finds
        // "C3".
        var or = Items().ApplyFilters([new FilterFromQuery { Property = "Name||Code", Operator = "contains", Value = "c3" }]);
        Assert.Equal(["Carrot"], or.Select(i => i.Name));

        // "&&" needs every listed property to match: only Carrot has "c" in both Name and Code.
        var and = Items().ApplyFilters([new FilterFromQuery { Property = "Name&&Code", Operator = "contains", Value = "c" }]);
        Assert.Equal(["Carrot"], and.Select(i => i.Name));

        // A path through a collection matches if any element matches.
        var tags = Items().ApplyFilters([new FilterFromQuery { Property = "Tags.Name", Operator = "=", Value = "yellow" }]);
        Assert.Equal(["Banana"], tags.Select(i => i.Name));

        // Separate filters combine with AND: the fruit tags give Apple and Banana, and the second
        // filter removes Apple.
        var both = Items().ApplyFilters([
            new FilterFromQuery { Property = "Tags.Name", Operator = "contains", Value = "FRUIT" },
            new FilterFromQuery { Property = "Name", Operator = "!=", Value = "Apple" }]);
        Assert.Equal(["Banana"], both.Select(i => i.Name));

        // A list of strings matches on a case-insensitive substring of any element: "RIP" is in
        // "ripe".
        var labels = Items().ApplyFilters([new FilterFromQuery { Property = "Labels", Operator = "contains", Value = "RIP" }]);
        Assert.Equal(["Apple"], labels.Select(i => i.Name));
    }

    [Fact]
    public void Filter_values_take_the_type_of_nullable_and_non_string_properties()
    {
        // The string "2" is converted to the nullable int type of Shelf. Banana's null Shelf never
        // matches.
        var nullable = new PaginationFromQuery { Filter = "[{\"Property\":\"Shelf\",\"Operator\":\">\",\"Value\":\"2\"}]" };
        Assert.Equal(["Carrot"], Items().ApplyFilterIfIsNotNull(nullable).Select(i => i.Name));

        Assert.Equal(["Carrot"], Items().ApplyFilters([new FilterFromQuery { Property = "Stock", Operator = ">", Value = "4" }]).Select(i => i.Name));
        Assert.Equal(["Apple"], Items().ApplyFilters([new FilterFromQuery { Property = "Shelf", Operator = "=", Value = "1" }]).Select(i => i.Name));

        // Values are converted to Guid and enum types; the enum name is matched without regard to
        // case.
        Assert.Equal(["Apple"], Items().ApplyFilters([new FilterFromQuery { Property = "Key", Operator = "=", Value = "0195f3a2-0000-7000-8000-000000000001" }]).Select(i => i.Name));
        Assert.Equal(["Apple"], Items().ApplyFilters([new FilterFromQuery { Property = "Day", Operator = "=", Value = "monday" }]).Select(i => i.Name));
        // "==" works the same as "=".
        var key = new PaginationFromQuery { Filter = "[{\"Property\":\"Key\",\"Operator\":\"==\",\"Value\":\"0195f3a2-0000-7000-8000-000000000001\"}]" };
        Assert.Equal(["Apple"], Items().ApplyFilterIfIsNotNull(key).Select(i => i.Name));

        // 3 is included on both sides: >= 3 gives 3 and 7, <= 3 gives 3 and 0.
        Assert.Equal(["Apple", "Carrot"], Items().ApplyFilters([new FilterFromQuery { Property = "Stock", Operator = ">=", Value = "3" }]).Select(i => i.Name));
        Assert.Equal(["Apple", "Banana"], Items().ApplyFilters([new FilterFromQuery { Property = "Stock", Operator = "<=", Value = "3" }]).Select(i => i.Name));
        Assert.Equal(["Banana"], Items().ApplyFilters([new FilterFromQuery { Property = "Stock", Operator = "==", Value = "0" }]).Select(i => i.Name));
    }

    [Fact]
    public void Sort_keys_that_name_no_property_are_skipped()
    {
        // An unknown sort key leaves the order unchanged, and a key after it still applies.
        var unknown = new PaginationFromQuery { Sort = "[{\"Property\":\"Nmae\",\"Descending\":false}]" };
        Assert.Equal(["Apple", "Banana", "Carrot"], Items().ApplyOrderIfIsNotNull(unknown).Select(i => i.Name));

        var then = new PaginationFromQuery { Sort = "[{\"Property\":\"Nmae\",\"Descending\":false},{\"Property\":\"Stock\",\"Descending\":true}]" };
        Assert.Equal(["Carrot", "Apple", "Banana"], Items().ApplyOrderIfIsNotNull(then).Select(i => i.Name));
    }

    [Fact]
    public async Task Domain_events_reach_every_registered_handler()
    {
        var services = new ServiceCollection()
            .AddSingleton<ItemCreatedLog>()
            .AddCoreEntitiesServices(o => o.EventHandlerAssemblies = [typeof(EntitiesTests).Assembly]);
        using var provider = services.BuildServiceProvider();
        using var scope = provider.CreateScope();

        await scope.ServiceProvider.GetRequiredService<IDomainEventHub<ItemCreated>>().Raise(new ItemCreated("pen"));

        // Both handlers must run. Order() is applied because their run order is not asserted.
        Assert.Equal(["first:pen", "second:pen"], provider.GetRequiredService<ItemCreatedLog>().Seen.Order());
    }

    [Fact]
    public void Core_services_set_culture_time_zone_and_version()
    {
        using var provider = new ServiceCollection()
            .AddCoreEntitiesServices(o => o.ApplicationVersion = "2.3.4")
            .BuildServiceProvider();

        Assert.Equal("2.3.4", provider.GetRequiredService<IApplicationInformation>().Version);
        // AddCoreEntitiesServices sets the default thread culture.
        Assert.Equal("es-CO", CultureInfo.DefaultThreadCurrentCulture!.Name);
        var utc = new DateTime(2026, 1, 1, 12, 0, 0, DateTimeKind.Utc);
        // 12:00 UTC becomes 07:00 local, a five-hour offset.
        Assert.Equal(new DateTime(2026, 1, 1, 7, 0, 0), DateTimeHelper.GetLocalTime(utc));
    }

    [Fact]
    public void Domain_transaction_completes_or_discards_the_ambient_work()
    {
        using var provider = new ServiceCollection().AddCoreEntitiesServices().BuildServiceProvider();
        var outcomes = new List<TransactionStatus>();

        foreach (var commit in new[] { true, false })
        {
            var transaction = provider.GetRequiredService<IDomainTransaction>();
            // BeginTransaction sets Transaction.Current, and the handler is hooked to it before
            // the outcome is decided.
            transaction.BeginTransaction();
            Transaction.Current!.TransactionCompleted += (_, e) => outcomes.Add(e.Transaction!.TransactionInformation.Status);
            if (commit) transaction.CommitTransaction(); else transaction.RollbackTransaction();
            // Committing or rolling back clears the ambient transaction.
            Assert.Null(Transaction.Current);
        }

        Assert.Equal([TransactionStatus.Committed, TransactionStatus.Aborted], outcomes);
    }

    [Fact]
    public void Patch_lists_changes_by_path_and_skips_audit_fields()
    {
        var original = new Item { Id = "1", Name = "Apple", Code = "A1", Parent = new() { Name = "Fruit", Stock = 1 } };
        // Id differs too but gives no operation. Code set to null gives a "replace", and nested
        // changes get a path like /Parent/Name.
        var modified = new Item { Id = "2", Name = "Apple", Code = null, Parent = new() { Name = "Fruits", Stock = 1 } };

        var operations = Patch.Create(original, modified);

        Assert.Equal(["replace /Code", "replace /Parent/Name"], operations.Select(o => $"{o.Op} {o.Path}").Order());
        Assert.Equal("Fruits", (string)operations.Single(o => o.Path == "/Parent/Name").Value!);
    }

    [Fact]
    public void Predicates_specifications_configuration_and_hash()
    {
        Expression<Func<Item, bool>> named = i => i.Name.StartsWith("B");
        Expression<Func<Item, bool>> stocked = i => i.Stock > 0;
        // Stocked, and B* or C3, and not B*: Apple fails the middle test and Banana has no stock,
        // leaving Carrot.
        Assert.Equal(["Carrot"], Items().Where(stocked.And(named.Or(i => i.Code == "C3")).And(named.Not())).Select(i => i.Name));
        // B* or stocked covers Banana, Apple and Carrot.
        Assert.Equal(3, Items().Where(named.Or(stocked)).Count());

        Assert.True(new InStock().IsSatisfiedBy(new Item { Stock = 1 }));
        Assert.False(new InStock().IsSatisfiedBy(new Item()));

        Environment.SetEnvironmentVariable("WELNONIX_TEST_DB_HOST", "db.local");
        // Value() replaces a token that names an environment variable with that variable's value.
        Assert.Equal("Host=db.local;Trusted", "Host=WELNONIX_TEST_DB_HOST;Trusted".Value());

        var hash = Utilities.CalculateMD5Hash("a", "b");
        Assert.Equal(hash, Utilities.CalculateMD5Hash("a", "b"));
        // "a","b" hashes differently from "ab", so the parts are not hashed as a plain
        // concatenation.
        Assert.NotEqual(hash, Utilities.CalculateMD5Hash("ab"));
        // The hash is formatted so that it parses as a Guid.
        Assert.True(Guid.TryParse(hash, out _));
    }
}
