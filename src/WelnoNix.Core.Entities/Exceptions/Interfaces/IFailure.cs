/*
 * Read-only view of one validation failure: property, display name and message.
 */
namespace WelnoNix.Core.Entities.Exceptions.Interfaces;

public interface IFailure
{
    string PropertyName { get; }
    string DisplayName { get; }
    string ErrorMessage { get; }
}
