/*
 * Base EF Core mapping for auditable entities. Configure runs the derived class's ConfigureEntry
 * first and then applies the shared key, tenant and audit-column settings, so those override any
 * conflicting settings made in ConfigureEntry. Audit columns get orders 101 to 108, placing them
 * after entity columns, and soft-deleted rows are hidden by a named query filter.
 */
using WelnoNix.Core.Entities.Abstractions;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace WelnoNix.Core.Contexts.Extensions
{
    public abstract class EntityTypeConfigurationAudit<TEntity> : IEntityTypeConfiguration<TEntity> where TEntity : AuditableEntity
    {
        public abstract void ConfigureEntry(EntityTypeBuilder<TEntity> builder);

        public void Configure(EntityTypeBuilder<TEntity> builder)
        {
            ConfigureEntry(builder);

            // The key and Id column are only set when ConfigureEntry did not ignore Id. Id is
            // capped at 40 characters and placed first.
            if (!builder.Metadata.IsIgnored(nameof(AuditableEntity.Id)))
            {
                builder.HasKey(e => e.Id);
                builder.Property(e => e.Id).HasColumnOrder(1).HasMaxLength(40);
            }

            // TenantId is configured by name because TEntity is only known to be AuditableEntity.
            // The runtime type check limits this to tenant entities, whose TenantId gets order
            // 100, just before the audit columns.
            if (typeof(AuditableTenantEntity).IsAssignableFrom(builder.Metadata.ClrType)
                && !builder.Metadata.IsIgnored(nameof(AuditableTenantEntity.TenantId)))
            {
                builder.Property(nameof(AuditableTenantEntity.TenantId)).HasMaxLength(40).IsRequired().HasColumnOrder(100);
            }

            // Aplica el orden a las propiedades de auditoría
            builder.Property(e => e.Active).HasColumnOrder(101).IsRequired();
            builder.Property(e => e.Created).HasColumnOrder(102).IsRequired();
            builder.Property(e => e.CreatedBy).HasColumnOrder(103).IsRequired();
            builder.Property(e => e.Modified).HasColumnOrder(104);
            builder.Property(e => e.ModifiedBy).HasColumnOrder(105).IsRequired(false);
            builder.Property(e => e.Delete).HasColumnOrder(106);
            builder.Property(e => e.DeleteBy).HasColumnOrder(107).IsRequired(false);
            builder.Property(e => e.Deleted).HasDefaultValue(false).HasColumnOrder(108).IsRequired();

            builder.HasIndex(p => p.Deleted);
            // The filter named "SoftDelete" drops rows with Deleted true from every query on this
            // entity unless the query ignores it.
            builder.HasQueryFilter("SoftDelete", p => !p.Deleted);
        }
    }
}
