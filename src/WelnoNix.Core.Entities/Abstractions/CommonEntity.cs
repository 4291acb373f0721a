/*
 * Lighter abstract base with only an identifier and creation stamp; the identifier again comes
 * from a version 7 GUID.
 */
using System.Diagnostics.CodeAnalysis;

namespace WelnoNix.Core.Entities.Abstractions;

[ExcludeFromCodeCoverage]
public abstract class CommonEntity
{
    public string Id { get; set; } = Guid.CreateVersion7().ToString();
    public DateTime Created { get; set; }
    public string CreatedBy { get; set; }
}
