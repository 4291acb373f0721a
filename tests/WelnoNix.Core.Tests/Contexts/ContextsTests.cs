/*
 * Integration tests for the entity data contexts against a shared database fixture. Each test
 * builds a provider whose ShopContext and ShopIdentityContext take a mutable TestUser as their
 * current user. They check audit stamping, tenant filtering, soft deletion, refused saves and a
 * current user read from an HTTP request. Changing the TestUser between scopes or saves switches
 * the user or tenant without rebuilding the provider. Because the database is shared, the tests
 * filter by names unique to each test before asserting.
 */
using Microsoft.AspNetCore.Http;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using System.Security.Claims;
using WelnoNix.Core.Contexts;
using WelnoNix.Core.Entities.Exceptions;
using WelnoNix.Core.Entities.Extensions;
using WelnoNix.Core.Entities.Interfaces.CurrentUser;
using WelnoNix.Core.Tests.Data;
using Microsoft.AspNetCore.Identity;

namespace WelnoNix.Core.Tests.Contexts;

public class ContextsTests(PostgresDatabase database) : IClassFixture<PostgresDatabase>
{
    /// <summary>
    /// Both contexts get the same TestUser instance, so changes made to it reach the saves and
    /// queries that follow.
    /// </summary>
    ServiceProvider Provider(TestUser user) => new ServiceCollection()
        .AddCoreEntitiesServices()
        .AddDataContexts<ShopContext>(database.Use, user)
        .AddIdentityDataContexts<ShopIdentityContext, AppUser, IdentityRole>(database.Use, user)
        .BuildServiceProvider();

    [Fact]
    public async Task Saving_stamps_audit_fields_tenant_and_soft_deletes()
    {
        var user = new TestUser("ana", "tenant-a");
        using var provider = Provider(user);
        // The id outlives the first scope, so a second scope with a fresh context can look the row
        // up.
        string id;
        using (var scope = provider.CreateScope())
        {
            var context = scope.ServiceProvider.GetRequiredService<ShopContext>();
            var gadget = new Gadget { Name = "lamp", Maker = new Maker { Name = "Acme" } };
            context.Add(gadget);
            await context.SaveChangesAsync();
            id = gadget.Id;
            Assert.Equal("ana", gadget.CreatedBy);
            Assert.Equal("tenant-a", gadget.TenantId);
            Assert.NotEqual(default, gadget.Created);
            // The Maker added along with the gadget is stamped too, not only the root entity.
            Assert.Equal("ana", gadget.Maker!.CreatedBy);

            // Switching the user mid-scope shows that ModifiedBy comes from the user at save time.
            // It also shows that the synchronous SaveChanges stamps just like the async one.
            user.SetUserId("bob");
            gadget.Stock = 3;
            context.SaveChanges();
            Assert.Equal("bob", gadget.ModifiedBy);
            Assert.NotNull(gadget.Modified);

            // Remove turns into a soft delete: the row stays and is flagged, as the next scope
            // checks.
            context.Remove(gadget);
            await context.SaveChangesAsync();
        }

        using (var scope = provider.CreateScope())
        {
            var context = scope.ServiceProvider.GetRequiredService<ShopContext>();
            // The default query of a fresh context hides the flagged row. IgnoreQueryFilters still
            // finds it, with Deleted set, DeleteBy bob and a Delete time.
            Assert.False(await context.Gadgets.AnyAsync(g => g.Id == id));
            var removed = await context.Gadgets.IgnoreQueryFilters().SingleAsync(g => g.Id == id);
            Assert.True(removed.Deleted);
            Assert.Equal("bob", removed.DeleteBy);
            Assert.NotNull(removed.Delete);

            // Editing a soft-deleted row later sets ModifiedBy to cid but keeps bob's delete stamp
            // and time.
            var deletedAt = removed.Delete;
            user.SetUserId("cid");
            removed.Stock = 4;
            await context.SaveChangesAsync();
            Assert.Equal(("bob", deletedAt, "cid"), (removed.DeleteBy, removed.Delete, removed.ModifiedBy));
        }
    }

    [Fact]
    public async Task Queries_see_only_the_current_tenant()
    {
        var user = new TestUser("ana", "tenant-x");
        using var provider = Provider(user);
        using (var scope = provider.CreateScope())
        {
            var context = scope.ServiceProvider.GetRequiredService<ShopContext>();
            context.Add(new Gadget { Name = "x-only" });
            await context.SaveChangesAsync();
        }

        // The x row was saved as tenant-x. After the switch to tenant-y, the query below returns
        // only y-only, so the tenant-x row is filtered out.
        user.TenantId = "tenant-y";
        using (var scope = provider.CreateScope())
        {
            var context = scope.ServiceProvider.GetRequiredService<ShopContext>();
            context.Add(new Gadget { Name = "y-only" });
            await context.SaveChangesAsync();
            // EndsWith("-only") narrows the query to this test's rows in the shared database.
            Assert.Equal(["y-only"], await context.Gadgets.Where(g => g.Name.EndsWith("-only")).Select(g => g.Name).ToListAsync());
        }
    }

    [Fact]
    public async Task The_identity_context_audits_the_same_way()
    {
        // ShopIdentityContext comes from AddIdentityDataContexts, and this test checks that it
        // stamps, sets the tenant and soft-deletes like ShopContext.
        using var provider = Provider(new TestUser("ida", "tenant-i"));
        using var scope = provider.CreateScope();
        var context = scope.ServiceProvider.GetRequiredService<ShopIdentityContext>();

        var gadget = new Gadget { Name = "identity" };
        context.Gadgets.Add(gadget);
        await context.SaveChangesAsync();
        context.Gadgets.Remove(gadget);
        // The synchronous SaveChanges after Remove still soft-deletes: Deleted turns true and the
        // query below finds nothing.
        context.SaveChanges();

        Assert.Equal(("ida", "tenant-i", true), (gadget.CreatedBy, gadget.TenantId, gadget.Deleted));
        Assert.Empty(await context.Gadgets.Where(g => g.Id == gadget.Id).ToListAsync());
    }

    [Fact]
    public async Task Tenant_and_soft_delete_filters_hold_whichever_is_set_first()
    {
        // Each tenant gets one kept and one removed gadget. The loop ends on order-b, so reads run
        // as order-b.
        var user = new TestUser("ana", "order-a");
        using var provider = Provider(user);
        foreach (var tenant in new[] { "order-a", "order-b" })
        {
            user.TenantId = tenant;
            using var scope = provider.CreateScope();
            var context = scope.ServiceProvider.GetRequiredService<ShopContext>();
            context.AddRange(new Gadget { Name = tenant + "-kept" }, new Gadget { Name = tenant + "-gone" });
            await context.SaveChangesAsync();
            context.Remove(await context.Gadgets.SingleAsync(g => g.Name == tenant + "-gone"));
            await context.SaveChangesAsync();
        }

        using var read = provider.CreateScope();
        var configurationsFirst = read.ServiceProvider.GetRequiredService<ShopContext>();
        var baseFirst = read.ServiceProvider.GetRequiredService<ShopIdentityContext>();
        // Both context types must hide the other tenant's rows and the removed row, leaving
        // exactly order-b-kept.
        Assert.Equal(["order-b-kept"], await configurationsFirst.Gadgets.Where(g => g.Name.StartsWith("order")).Select(g => g.Name).ToListAsync());
        Assert.Equal(["order-b-kept"], await baseFirst.Gadgets.Where(g => g.Name.StartsWith("order")).Select(g => g.Name).ToListAsync());
    }

    [Fact]
    public async Task An_excluded_identity_type_also_excludes_its_subclasses()
    {
        using var provider = Provider(new TestUser("ida", "tenant-i"));
        using var scope = provider.CreateScope();
        var context = scope.ServiceProvider.GetRequiredService<ShopIdentityContext>();

        // Reading back exactly the saved user checks that neither a tenant nor a soft-delete
        // filter hides AppUser rows.
        context.Users.Add(new AppUser { UserName = "derived" });
        await context.SaveChangesAsync();

        Assert.Equal(["derived"], await context.Users.Select(u => u.UserName).ToListAsync());
    }

    [Fact]
    public async Task Failures_and_unmarked_entities_are_refused()
    {
        using var provider = Provider(new TestUser("ana", "tenant-a"));
        using var scope = provider.CreateScope();
        var context = scope.ServiceProvider.GetRequiredService<ShopContext>();

        // The save must fail for this 30-character name. UpdateException then lists an entry
        // starting with Gadget.
        context.Add(new Gadget { Name = new string('n', 30) });
        var update = await Assert.ThrowsAsync<UpdateException>(() => context.SaveChangesAsync());
        Assert.Contains(update.Entries, e => e.StartsWith("Gadget"));

        // LooseContext is built directly, not through AddDataContexts. The refusal happens when
        // the model is built, which is why reading Model must throw.
        var options = new DbContextOptionsBuilder<LooseContext>();
        database.Use(options);
        using var loose = new LooseContext(options.Options);
        var refused = Assert.Throws<Exception>(() => loose.Model);
        Assert.Contains("Loose", refused.Message);
    }

    [Fact]
    public void The_current_user_comes_from_the_request()
    {
        // Only the current-user service is registered. The accessor gets its HttpContext after the
        // anonymous scope, so one provider covers both cases.
        using var provider = new ServiceCollection().AddCurrentUserService().BuildServiceProvider();
        var accessor = provider.GetRequiredService<IHttpContextAccessor>();
        using (var anonymous = provider.CreateScope())
        {
            var nobody = anonymous.ServiceProvider.GetRequiredService<ICurrentUserService>();
            // With no HTTP context, UserId falls back to the UserNotLogged value and Token is
            // empty.
            Assert.Equal(nobody.UserNotLogged, nobody.UserId);
            Assert.Equal("", nobody.Token);
        }

        var http = new DefaultHttpContext
        {
            User = new ClaimsPrincipal(new ClaimsIdentity([
                new("user_id", "u1"), new("user_name", "Ana"), new("role", "admin"), new("role", "sales"),
                new("tenant_id", "t1"), new("channel", "web")], "test")),
        };
        // Token is expected to be the header value after the "Bearer " prefix, here abc.def.
        http.Request.Headers.Authorization = "Bearer abc.def";
        accessor.HttpContext = http;
        using var scope = provider.CreateScope();
        var current = scope.ServiceProvider.GetRequiredService<ICurrentUserService>();

        // The user_id, user_name, tenant_id and channel claims map to UserId, UserName, TenantId
        // and Channel.
        Assert.Equal(("u1", "Ana", "t1", "web", "abc.def"), (current.UserId, current.UserName, current.TenantId, current.Channel, current.Token));
        // Each role claim becomes one entry, in claim order, because Assert.Equal compares the
        // sequence in order.
        Assert.Equal(["admin", "sales"], current.Roles);
    }
}
