/*
 * Contract for raising a domain event; DependencyContainer maps it to DomainEventHub per scope.
 */
namespace WelnoNix.Core.Entities.Interfaces.Events;

public interface IDomainEventHub<EventType>
    where EventType : IDomainEvent
{
    ValueTask Raise(EventType eventTypeInstance);
}
