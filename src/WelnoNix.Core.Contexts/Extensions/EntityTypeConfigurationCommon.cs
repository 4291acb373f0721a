/*
 * Same pattern as the auditable base, but for CommonEntity. ConfigureEntry runs first, then Id
 * becomes a 40-character key in column 1 unless ignored, and Created and CreatedBy are made
 * required at orders 100 and 101. No tenant handling or soft-delete filter is applied.
 */
using WelnoNix.Core.Entities.Abstractions;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace WelnoNix.Core.Contexts.Extensions
{
    public abstract class EntityTypeConfigurationCommon<TEntity> : IEntityTypeConfiguration<TEntity> where TEntity : CommonEntity
    {
        public abstract void ConfigureEntry(EntityTypeBuilder<TEntity> builder);

        public void Configure(EntityTypeBuilder<TEntity> builder)
        {
            ConfigureEntry(builder);

            if (!builder.Metadata.IsIgnored(nameof(AuditableEntity.Id)))
            {
                builder.HasKey(e => e.Id);
                builder.Property(e => e.Id).HasColumnOrder(1).HasMaxLength(40);
            }

            builder.Property(e => e.Created).HasColumnOrder(100).IsRequired();
            builder.Property(e => e.CreatedBy).HasColumnOrder(101).IsRequired();
        }
    }
}
