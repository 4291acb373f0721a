/*
 * Abstract base holding the audit fields of IAuditableEntity: creation, modification and
 * soft-deletion stamps plus an active flag that starts true.
 */
using WelnoNix.Core.Entities.Interfaces.Audit;
using System.Diagnostics.CodeAnalysis;

namespace WelnoNix.Core.Entities.Abstractions;

[ExcludeFromCodeCoverage]
public abstract class AuditableEntity : IAuditableEntity
{
    /// <summary>
    /// Set at construction from a version 7 GUID, whose leading digits encode the creation time in
    /// milliseconds.
    /// </summary>
    public string Id { get; set; } = Guid.CreateVersion7().ToString();
    public bool Active { get; set; } = true;
    public DateTime Created { get; set; }
    public string CreatedBy { get; set; }
    public DateTime? Modified { get; set; }
    public string ModifiedBy { get; set; }
    public DateTime? Delete { get; set; }
    public string DeleteBy { get; set; }
    public bool Deleted { get; set; }
}
