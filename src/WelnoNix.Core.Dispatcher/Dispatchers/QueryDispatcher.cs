/*
 * Resolves the handler for a query's runtime type and wraps it in a QueryExecutionTimeBehavior
 * built with a logger from the service provider, then awaits that behavior's Handle. Unlike
 * commands, queries get no validation layer. A missing handler raises InvalidOperationException,
 * while a missing logger is passed on as null.
 */
using WelnoNix.Core.Dispatcher.Behaviors;
using WelnoNix.Core.Dispatcher.Interfaces.Dispatchers;
using WelnoNix.Core.Dispatcher.Interfaces.Queries;
using Microsoft.Extensions.Logging;

using System;
using System.Threading;
using System.Threading.Tasks;

namespace WelnoNix.Core.Dispatcher.Dispatchers
{
    public class QueryDispatcher : IQueryDispatcher
    {
        private readonly IServiceProvider _serviceProvider;

        public QueryDispatcher(IServiceProvider serviceProvider)
        {
            _serviceProvider = serviceProvider;
        }

        public async Task<TResult> Query<TResult>(IQuery<TResult> query, CancellationToken cancellationToken = default)
        {
            var queryType = query.GetType();

            // For a class Y implementing IQuery<string>, this requests IQueryHandler<Y, string>,
            // so the registered handler must use the same result type.
            var handlerType = typeof(IQueryHandler<,>).MakeGenericType(queryType, typeof(TResult));

            object handler = _serviceProvider.GetService(handlerType)
                 ?? throw new InvalidOperationException($"No Handler found for query type {queryType.Name}");

            var behaviorType = typeof(QueryExecutionTimeBehavior<,>).MakeGenericType(queryType, typeof(TResult));

            Type loggerType = typeof(ILogger<>).MakeGenericType(behaviorType);

            object? logger = _serviceProvider.GetService(loggerType);

            dynamic finalBehaviorInstance = Activator.CreateInstance(behaviorType, handler, logger);

            return await finalBehaviorInstance.Handle((dynamic)query, cancellationToken).ConfigureAwait(false);
        }
    }
}
