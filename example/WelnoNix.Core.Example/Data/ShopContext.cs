/*
 * Builds the EF Core model for the example shop: ShopContext exposes Products, applies
 * ProductConfiguration ahead of the base model setup and maps every DateTime to timestamp without
 * time zone, while ProductRepository puts the generic repository over that context behind
 * IProductRepository.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using WelnoNix.Core.Contexts.Base;
using WelnoNix.Core.Contexts.Extensions;
using WelnoNix.Core.Entities.Interfaces.CurrentUser;
using WelnoNix.Core.Entities.Interfaces.Repository;
using WelnoNix.Core.Example.Domain;
using WelnoNix.Core.Repositories.Base;

namespace WelnoNix.Core.Example.Data;

public class ShopContext(DbContextOptions<ShopContext> options, ICurrentUserService currentUserService) : BaseContexts(options, currentUserService)
{
    public DbSet<Product> Products => Set<Product>();

    protected override void OnModelCreating(ModelBuilder modelBuilder)
    {
        // Runs before base.OnModelCreating, so the product rules are already in the builder when
        // the base class receives it.
        modelBuilder.ApplyConfiguration(new ProductConfiguration());
        base.OnModelCreating(modelBuilder);
    }

    // The audit stamps are local times (DateTimeHelper): PostgreSQL keeps them without a time zone.
    protected override void ConfigureConventions(ModelConfigurationBuilder configurationBuilder)
        => configurationBuilder.Properties<DateTime>().HaveColumnType("timestamp without time zone");
}

public class ProductConfiguration : EntityTypeConfigurationAudit<Product>
{
    public override void ConfigureEntry(EntityTypeBuilder<Product> builder)
    {
        builder.Property(p => p.Name).HasMaxLength(60);
        builder.Property(p => p.Category).HasMaxLength(30);
        // Twelve digits with two after the point, so the largest storable price is 9999999999.99.
        builder.Property(p => p.Price).HasPrecision(12, 2);
    }
}

public interface IProductRepository : IRepository<Product>;

public class ProductRepository(ShopContext context) : BaseRepository<Product>(context), IProductRepository;
