/*
 * Contract for entities with a string ID, an active flag, and who and when stamps for creation,
 * modification and soft deletion.
 */
namespace WelnoNix.Core.Entities.Interfaces.Audit;

public interface IAuditableEntity
{
    string Id { get; set; }
    bool Active { get; set; }
    DateTime Created { get; set; }
    string CreatedBy { get; set; }
    DateTime? Modified { get; set; }
    string ModifiedBy { get; set; }
    DateTime? Delete { get; set; }
    string DeleteBy { get; set; }
    bool Deleted { get; set; }
}
