/*
 * Routes a request to the command or the query dispatcher according to the interface it
 * implements, so callers have a single entry point. Both dispatchers are required at construction,
 * and a null request is rejected before routing.
 */
using WelnoNix.Core.Dispatcher.Interfaces.Commands;
using WelnoNix.Core.Dispatcher.Interfaces.Dispatchers;
using WelnoNix.Core.Dispatcher.Interfaces.Queries;
using WelnoNix.Core.Dispatcher.Interfaces.Requests;
using System;

using System.Threading;
using System.Threading.Tasks;

namespace WelnoNix.Core.Dispatcher.Dispatchers
{
    public class DefaultDispatcher : IDispatcher
    {
        private readonly ICommandDispatcher _commandDispatcher;
        private readonly IQueryDispatcher _queryDispatcher;

        public DefaultDispatcher(ICommandDispatcher commandDispatcher, IQueryDispatcher queryDispatcher)
        {
            _commandDispatcher = commandDispatcher ?? throw new ArgumentNullException(nameof(commandDispatcher));
            _queryDispatcher = queryDispatcher ?? throw new ArgumentNullException(nameof(queryDispatcher));
        }

        public Task<TResult> Send<TResult>(IRequest<TResult> request, CancellationToken cancellationToken = default)
        {
            ArgumentNullException.ThrowIfNull(request);

            // Cases are tested in order, so a request implementing both ICommand<TResult> and
            // IQuery<TResult> goes to the command dispatcher. A request implementing neither
            // throws InvalidOperationException.
            return request switch
            {
                ICommand<TResult> command => _commandDispatcher.Send(command, cancellationToken),
                IQuery<TResult> query => _queryDispatcher.Query(query, cancellationToken),
                _ => throw new InvalidOperationException($"Request of type {request.GetType().Name} is not supported.")
            };
        }
    }
}
