/*
 * Adds a TenantId string to the audited base so subclasses satisfy IAuditableTenantEntity.
 */
using WelnoNix.Core.Entities.Interfaces.Audit;
using System.Diagnostics.CodeAnalysis;

namespace WelnoNix.Core.Entities.Abstractions;

[ExcludeFromCodeCoverage]
public abstract class AuditableTenantEntity : AuditableEntity, IAuditableTenantEntity
{
    public string TenantId { get; set; }
}
