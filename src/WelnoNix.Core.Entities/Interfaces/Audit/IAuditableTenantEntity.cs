/*
 * Audit contract extended with the identifier of the owning tenant.
 */
namespace WelnoNix.Core.Entities.Interfaces.Audit;

public interface IAuditableTenantEntity : IAuditableEntity
{
    string TenantId { get; set; }
}
