using Microsoft.AspNetCore.Identity;
using Microsoft.AspNetCore.Identity.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using Npgsql;
using WelnoNix.Core.Contexts.Base;
using WelnoNix.Core.Contexts.Extensions;
using WelnoNix.Core.Entities.Abstractions;
using WelnoNix.Core.Entities.Interfaces.CurrentUser;

namespace WelnoNix.Core.Tests.Data;

/// <summary>
/// Common entity that Gadget optionally points to; only ShopContext applies its configuration.
/// </summary>
public class Maker : CommonEntity
{
    public string Name { get; set; } = "";
}

/// <summary>
/// Audited, tenant-scoped entity that both Shop contexts expose; MakerId and Maker are nullable, so
/// a gadget may have no maker.
/// </summary>
public class Gadget : AuditableTenantEntity
{
    public string Name { get; set; } = "";
    public int Stock { get; set; }
    public string? MakerId { get; set; }
    public Maker? Maker { get; set; }
}

/// <summary>
/// Has no base entity, so LooseContext exposes a type outside the CommonEntity and
/// AuditableTenantEntity hierarchy.
/// </summary>
public class Loose
{
    public int Id { get; set; }
}

public class GadgetConfiguration : EntityTypeConfigurationAudit<Gadget>
{
    /// <summary>
    /// Only caps Name at 20 characters; everything else comes from the audit configuration base.
    /// </summary>
    public override void ConfigureEntry(EntityTypeBuilder<Gadget> builder) => builder.Property(g => g.Name).HasMaxLength(20);
}

public class MakerConfiguration : EntityTypeConfigurationCommon<Maker>
{
    public override void ConfigureEntry(EntityTypeBuilder<Maker> builder) => builder.Property(m => m.Name).HasMaxLength(20);
}

public class ShopContext(DbContextOptions<ShopContext> options, ICurrentUserService currentUserService) : BaseContexts(options, currentUserService)
{
    public DbSet<Gadget> Gadgets => Set<Gadget>();

    // The contexts stamp local times (DateTimeHelper), which PostgreSQL keeps without a time zone.
    protected override void ConfigureConventions(ModelConfigurationBuilder configurationBuilder)
        => configurationBuilder.Properties<DateTime>().HaveColumnType("timestamp without time zone");

    protected override void OnModelCreating(ModelBuilder modelBuilder)
    {
        // The entity configurations are applied before base.OnModelCreating runs, the opposite of
        // ShopIdentityContext.
        modelBuilder.ApplyConfiguration(new GadgetConfiguration());
        modelBuilder.ApplyConfiguration(new MakerConfiguration());
        base.OnModelCreating(modelBuilder);
    }
}

/// <summary>
/// Gets null! instead of a current user service and declares only the Loose set, without the
/// ConfigureConventions override of the two Shop contexts.
/// </summary>
public class LooseContext(DbContextOptions<LooseContext> options) : BaseContexts(options, null!)
{
    public DbSet<Loose> Loose => Set<Loose>();
}

public class AppUser : IdentityUser { }

/// <summary>Calls the base first, then applies its configurations; <see cref="ShopContext"/> does the other order.</summary>
public class ShopIdentityContext(DbContextOptions<ShopIdentityContext> options, ICurrentUserService currentUserService)
    : BaseIdentityContexts<AppUser, IdentityRole>(options, currentUserService)
{
    public DbSet<Gadget> Gadgets => Set<Gadget>();

    // The contexts stamp local times (DateTimeHelper), which PostgreSQL keeps without a time zone.
    protected override void ConfigureConventions(ModelConfigurationBuilder configurationBuilder)
        => configurationBuilder.Properties<DateTime>().HaveColumnType("timestamp without time zone");

    protected override void OnModelCreating(ModelBuilder modelBuilder)
    {
        base.OnModelCreating(modelBuilder);
        modelBuilder.ApplyConfiguration(new GadgetConfiguration());
    }

    /// <summary>
    /// Ignores whatever TypesExclude the caller passes and always hands the base the Identity user,
    /// role, claim, login, token and passkey types instead.
    /// </summary>
    protected override void EntityTypeValidation(ModelBuilder modelBuilder, List<Type>? TypesExclude = null)
        => base.EntityTypeValidation(modelBuilder, [typeof(IdentityUser), typeof(IdentityRole), typeof(IdentityUserClaim<string>),
            typeof(IdentityUserRole<string>), typeof(IdentityUserLogin<string>), typeof(IdentityRoleClaim<string>), typeof(IdentityUserToken<string>), typeof(IdentityUserPasskey<string>), typeof(IdentityPasskeyData)]);
}

/// <summary>
/// Fixed fake user: the name is always "tester", there are no roles, and Channel and Token are
/// empty. Only UserId (through SetUserId) and TenantId can change after construction.
/// </summary>
public class TestUser(string userId, string tenantId) : ICurrentUserService
{
    public string UserId { get; private set; } = userId;
    public string UserName => "tester";
    public string[] Roles => [];
    public string TenantId { get; set; } = tenantId;
    public string UserNotLogged => "none";
    public void SetUserId(string newUserId) => UserId = newUserId;
    public string Channel => "";
    public string Token => "";
}

/// <summary>A database of its own for each test class on the PostgreSQL server that scripts/test.sh starts.</summary>
public sealed class PostgresDatabase : IAsyncLifetime
{
    /// <summary>The connection string that scripts/test.sh hands on, pointed at another database.</summary>
    public static string ConnectionStringFor(string database) => new NpgsqlConnectionStringBuilder(
        Environment.GetEnvironmentVariable("WELNONIX_TEST_DB")
        ?? "Host=127.0.0.1;Port=5432;Database=welnonix_tests;Username=welnonix;Password=welnonix")
    { Database = database }.ConnectionString;

    /// <summary>
    /// Each fixture instance takes a fresh name from the first 12 characters of a GUID in "N"
    /// format, so parallel test classes never share a database.
    /// </summary>
    public string ConnectionString { get; } = ConnectionStringFor("welnonix_" + Guid.NewGuid().ToString("N")[..12]);

    public void Use(DbContextOptionsBuilder options) => options.UseNpgsql(ConnectionString);

    /// <summary>
    /// EnsureCreatedAsync creates the database and every table of the ShopIdentityContext model,
    /// the Identity tables plus Gadget and the Maker it references. It does nothing if the database
    /// already exists.
    /// </summary>
    public async Task InitializeAsync()
    {
        var options = new DbContextOptionsBuilder<ShopIdentityContext>();
        Use(options);
        // The context needs a current user even for schema work, so a throwaway "setup" user is
        // passed.
        await using var context = new ShopIdentityContext(options.Options, new TestUser("setup", "setup"));
        await context.Database.EnsureCreatedAsync();
    }

    public async Task DisposeAsync()
    {
        // Pooled connections would keep the database open, and PostgreSQL refuses to drop a
        // database that still has connections, so the pools are cleared before the delete.
        NpgsqlConnection.ClearAllPools();
        var options = new DbContextOptionsBuilder<ShopIdentityContext>();
        Use(options);
        await using var context = new ShopIdentityContext(options.Options, new TestUser("setup", "setup"));
        await context.Database.EnsureDeletedAsync();
    }
}
