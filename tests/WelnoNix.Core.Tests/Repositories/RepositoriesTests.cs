/*
 * Repository tests against a PostgreSQL database shared by the whole class through IClassFixture,
 * so rows written by one test stay visible to the others. Each test builds its own service
 * provider with a distinct tenant string and gives its rows a name prefix, then filters by that
 * prefix. AddRepositories scans this assembly and registers the repository classes declared at the
 * top under their interfaces. The tests cover CRUD and soft removal, paging with JSON filter and
 * sort strings, default ordering, reads split from writes, and domain transactions.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using WelnoNix.Core.Contexts;
using WelnoNix.Core.Entities.Extensions;
using WelnoNix.Core.Entities.Interfaces.Repository;
using WelnoNix.Core.Entities.Paginations;
using WelnoNix.Core.Repositories;
using WelnoNix.Core.Repositories.Base;
using WelnoNix.Core.Tests.Data;

namespace WelnoNix.Core.Tests.Repositories;

/// <summary>
/// AddRepositories registers each of these classes under the interface it implements, so tests
/// resolve the interfaces only.
/// </summary>
public interface IGadgetRepository : IRepository<Gadget> { }
public class GadgetRepository(ShopContext context) : BaseRepository<Gadget>(context), IGadgetRepository { }

public interface IMakerReadonlyRepository : IReadOnlyRepository<Maker> { }
public class MakerReadonlyRepository(ShopContext context) : ReadOnlyBaseRepository<Maker>(context), IMakerReadonlyRepository { }
public interface IMakerWritableRepository : IWritableRepository<Maker> { }
public class MakerWritableRepository(ShopContext context) : WritableBaseRepository<Maker>(context), IMakerWritableRepository { }

/// <summary>
/// A single database fixture instance serves every test in this class.
/// </summary>
public class RepositoriesTests(PostgresDatabase database) : IClassFixture<PostgresDatabase>
{
    /// <summary>
    /// Each call builds a new provider. TestUser's first argument "repo" is what later appears as
    /// CreatedBy on saved rows.
    /// </summary>
    ServiceProvider Provider(string tenant) => new ServiceCollection()
        .AddCoreEntitiesServices()
        .AddDataContexts<ShopContext>(database.Use, new TestUser("repo", tenant))
        .AddRepositories(typeof(RepositoriesTests).Assembly)
        .BuildServiceProvider();

    /// <summary>
    /// Names are the prefix plus a two-digit index and Stock equals the index; for example a count
    /// of 12 with "page" gives page01 to page12 with Stock 1 to 12. All rows are saved in one call.
    /// </summary>
    static async Task Seed(IGadgetRepository gadgets, int count, string prefix)
    {
        await gadgets.AddRangeAsync(Enumerable.Range(1, count).Select(i => new Gadget { Name = $"{prefix}{i:00}", Stock = i }).ToList());
        await gadgets.SaveChangesAsync();
    }

    [Fact]
    public async Task Writes_and_reads_through_the_repository_interface()
    {
        using var provider = Provider("t-crud");
        using var scope = provider.CreateScope();
        var gadgets = scope.ServiceProvider.GetRequiredService<IGadgetRepository>();

        var maker = new Maker { Name = "Acme" };
        var added = await gadgets.AddAsync(new Gadget { Name = "crud-a", Stock = 1, Maker = maker });
        await Seed(gadgets, 2, "crud-b");
        // FindAsync returns the very instance the same scope's context is already tracking.
        Assert.Same(added, await gadgets.FindAsync(added.Id));

        added.Stock = 9;
        Assert.True(await gadgets.UpdateAsync(added));
        await gadgets.SaveChangesAsync();
        // The removed row disappears from normal reads but is still returned when query filters
        // are ignored, as the assertions below show.
        Assert.True(await gadgets.RemoveAsync((await gadgets.FindAsync(g => g.Name == "crud-b01"))!));
        await gadgets.SaveChangesAsync();

        // A new scope gives a new context, so these reads come from the database and not from
        // tracked instances.
        using var fresh = provider.CreateScope();
        var reader = fresh.ServiceProvider.GetRequiredService<IGadgetRepository>();
        // Two rows match: crud-a and crud-b02, because crud-b01 was removed.
        Assert.Equal(2, await reader.CountAsync(g => g.Name.StartsWith("crud")));
        Assert.False(await reader.AnyAsync(g => g.Name == "crud-b01"));
        Assert.True(await reader.AnyAsync(g => g.Stock == 9));

        // Tracking is turned off and Maker is included, so the entity comes back with its
        // navigation loaded but not attached to the context.
        var loaded = (await reader.GetAsync(g => g.Name == "crud-a", c => c.EnableTracking(false).Includes(q => q.Include(g => g.Maker)))).Single();
        Assert.Equal("Acme", loaded.Maker!.Name);
        Assert.Equal(EntityState.Detached, fresh.ServiceProvider.GetRequiredService<ShopContext>().Entry(loaded).State);

        // IgnoreQueryFilters brings back the removed crud-b01 as well.
        var withDeleted = await reader.GetAsync(c => c.IgnoreQueryFilters().OrderByDescending(g => g.Name));
        Assert.Equal(["crud-b02", "crud-b01", "crud-a"], withDeleted.Where(g => g.Name.StartsWith("crud")).Select(g => g.Name));
        Assert.Equal(["crud-a", "crud-b02"], (await reader.GetAsync()).Where(g => g.Name.StartsWith("crud")).OrderBy(g => g.Name).Select(g => g.Name));
    }

    [Fact]
    public async Task Pages_filter_and_sort_from_query_parameters()
    {
        using var provider = Provider("t-page");
        using var scope = provider.CreateScope();
        var gadgets = scope.ServiceProvider.GetRequiredService<IGadgetRepository>();
        await Seed(gadgets, 12, "page");

        // Trace: Stock runs from 1 to 12 and the filter Stock > 2 keeps 10 rows. Sorting
        // descending gives 12 down to 3. With 5 per page there are 2 pages, and page 2 holds 7, 6,
        // 5, 4, 3 with no next page.
        var page = await gadgets.GetAsync(new PaginationFromQuery
        {
            Page = 2,
            RecordsPerPage = 5,
            Filter = "[{\"Property\":\"Stock\",\"Operator\":\">\",\"Value\":\"2\"}]",
            Sort = "[{\"Property\":\"Stock\",\"Descending\":true}]",
        });

        Assert.Equal((10, 2, 2, 5, false), (page.Cant, page.TotalPages, page.Page, page.RecordsPerPage, page.CanNext));
        Assert.Equal([7, 6, 5, 4, 3], page.Records.Select(g => g.Stock));

        // Stock <= 6 leaves 6 rows, which make 2 pages of 5; requesting page 9 returns the last
        // page, 2, which holds one row.
        var last = await gadgets.GetAsync(new PaginationFromQuery { Page = 9, RecordsPerPage = 5 }, g => g.Stock <= 6);
        Assert.Equal((2, 2), (last.Page, last.TotalPages));
        Assert.Single(last.Records);
        // A token that is already cancelled makes the paged read throw.
        await Assert.ThrowsAnyAsync<OperationCanceledException>(() => gadgets.GetAsync(new PaginationFromQuery(), null, null, new CancellationToken(true)));
    }

    [Fact]
    public async Task Pages_without_a_known_sort_keep_the_configured_order_or_follow_creation()
    {
        using var provider = Provider("t-order");
        using var scope = provider.CreateScope();
        var gadgets = scope.ServiceProvider.GetRequiredService<IGadgetRepository>();
        await Seed(gadgets, 4, "order");
        // Created is moved back by Stock minutes, so order04 becomes the oldest row and order01
        // the newest.
        await scope.ServiceProvider.GetRequiredService<ShopContext>().Gadgets
            .ExecuteUpdateAsync(s => s.SetProperty(g => g.Created, g => g.Created.AddMinutes(-g.Stock)));

        var created = await gadgets.GetAsync(new PaginationFromQuery { RecordsPerPage = 4 }, null, c => c.EnableTracking(false));
        // With no sort and no configured order, rows come oldest first, giving order04 down to
        // order01.
        Assert.Equal(["order04", "order03", "order02", "order01"], created.Records.Select(g => g.Name));

        // An ordering set in the configuration callback is kept when no Sort is given.
        var configured = await gadgets.GetAsync(new PaginationFromQuery { RecordsPerPage = 4 }, null, c => c.OrderBy(g => g.Name));
        Assert.Equal(["order01", "order02", "order03", "order04"], configured.Records.Select(g => g.Name));

        // The unknown property "Nmae" is ignored: the count stays 4 and the order falls back to
        // creation.
        var unknown = await gadgets.GetAsync(new PaginationFromQuery { Sort = "[{\"Property\":\"Nmae\",\"Descending\":false}]" });
        Assert.Equal(4, unknown.Cant);
        Assert.Equal(["order04", "order03", "order02", "order01"], unknown.Records.Select(g => g.Name));

        // The unknown key is skipped and the next key, Name, decides the order.
        var known = await gadgets.GetAsync(new PaginationFromQuery { Sort = "[{\"Property\":\"Nmae\",\"Descending\":false},{\"Property\":\"Name\",\"Descending\":false}]" });
        Assert.Equal(["order01", "order02", "order03", "order04"], known.Records.Select(g => g.Name));
    }

    [Fact]
    public async Task Pages_sort_by_dotted_paths_then_by_the_next_key()
    {
        using var provider = Provider("t-dotted");
        using var scope = provider.CreateScope();
        var gadgets = scope.ServiceProvider.GetRequiredService<IGadgetRepository>();
        Maker[] makers = [new() { Name = "Zeta" }, new() { Name = "Alfa" }];
        // makers[i % 2] gives odd indexes to the Alfa maker and even indexes to the Zeta maker.
        await gadgets.AddRangeAsync(Enumerable.Range(1, 6).Select(i => new Gadget { Name = $"dot{i}", Maker = makers[i % 2] }).ToList());
        await gadgets.SaveChangesAsync();

        var page = await gadgets.GetAsync(new PaginationFromQuery
        {
            RecordsPerPage = 6,
            Sort = "[{\"Property\":\"Maker.Name\",\"Descending\":false},{\"Property\":\"Name\",\"Descending\":true}]",
        });

        // Sorting Maker.Name ascending puts Alfa (dot5, dot3, dot1) before Zeta (dot6, dot4,
        // dot2), with Name descending inside each group.
        Assert.Equal(["dot5", "dot3", "dot1", "dot6", "dot4", "dot2"], page.Records.Select(g => g.Name));
    }

    [Fact]
    public async Task Read_only_and_writable_repositories_are_registered_by_their_interfaces()
    {
        using var provider = Provider("t-split");
        // The write happens in a scope that is disposed before the read, so the reader uses a
        // different context.
        using (var scope = provider.CreateScope())
        {
            var writer = scope.ServiceProvider.GetRequiredService<IMakerWritableRepository>();
            await writer.AddAsync(new Maker { Name = "split-one" });
            await writer.SaveChangesAsync();
        }

        using var read = provider.CreateScope();
        var reader = read.ServiceProvider.GetRequiredService<IMakerReadonlyRepository>();
        var maker = await reader.FindAsync(m => m.Name == "split-one");
        // CreatedBy is filled from the TestUser given to AddDataContexts.
        Assert.Equal("repo", maker!.CreatedBy);
        Assert.Equal(1, await reader.CountAsync(m => m.Name.StartsWith("split")));
        await Assert.ThrowsAnyAsync<OperationCanceledException>(() => reader.GetAsync(new PaginationFromQuery(), null, null, new CancellationToken(true)));
    }

    [Fact]
    public async Task Domain_transaction_commits_or_discards_repository_writes()
    {
        using var provider = Provider("t-tx");
        // One scope commits and one rolls back, each after calling SaveChangesAsync inside the
        // transaction.
        foreach (var (name, commit) in new[] { ("tx-kept", true), ("tx-dropped", false) })
        {
            using var scope = provider.CreateScope();
            var transaction = scope.ServiceProvider.GetRequiredService<IDomainTransaction>();
            var gadgets = scope.ServiceProvider.GetRequiredService<IGadgetRepository>();
            transaction.BeginTransaction();
            await gadgets.AddAsync(new Gadget { Name = name });
            await gadgets.SaveChangesAsync();
            if (commit) transaction.CommitTransaction(); else transaction.RollbackTransaction();
        }

        using var check = provider.CreateScope();
        var names = (await check.ServiceProvider.GetRequiredService<IGadgetRepository>().GetAsync(g => g.Name.StartsWith("tx-"))).Select(g => g.Name);
        // Only the committed row survives; the rolled-back save is discarded even though
        // SaveChangesAsync ran.
        Assert.Equal(["tx-kept"], names);
    }
}
