using WelnoNix.Core.Entities.Interfaces.Events;
using System.Diagnostics.CodeAnalysis;

namespace WelnoNix.Core.Entities.Services
{
    [ExcludeFromCodeCoverage]
    public class DomainEventHub<EventType>(IEnumerable<IDomainEventHandler<EventType>> EventHandlers) : IDomainEventHub<EventType>
        where EventType : IDomainEvent
    {
        /// <summary>
        /// Handlers are awaited one at a time in enumeration order. An exception from one stops the
        /// ones after it.
        /// </summary>
        public async ValueTask Raise(EventType eventTypeInstance)
        {
            foreach (var handler in EventHandlers)
            {
                await handler.Handle(eventTypeInstance);
            }
        }
    }
}
