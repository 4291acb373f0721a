/*
 * Empty marker interface for domain events.
 */
namespace WelnoNix.Core.Entities.Interfaces.Events;

public interface IDomainEvent
{
}
