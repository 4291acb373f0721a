/*
 * Handler contract for one domain event type; DependencyContainer finds implementations by
 * scanning assemblies.
 */
namespace WelnoNix.Core.Entities.Interfaces.Events;

public interface IDomainEventHandler<EventType>
    where EventType : IDomainEvent
{
    ValueTask Handle(EventType eventTypeInstance);
}
