/*
 * Wraps a query handler the same way as the command timer. It times the awaited inner call with a
 * stopwatch and logs the query type name with elapsed milliseconds when Information logging is
 * enabled, passing the result through.
 */
using WelnoNix.Core.Dispatcher.Interfaces.Queries;
using Microsoft.Extensions.Logging;
using System.Diagnostics;

namespace WelnoNix.Core.Dispatcher.Behaviors;

public sealed class QueryExecutionTimeBehavior<TQuery, TResult>(
        IQueryHandler<TQuery, TResult> next,
        ILogger<QueryExecutionTimeBehavior<TQuery, TResult>?> logger
    ) : IQueryHandler<TQuery, TResult>
        where TQuery : IQuery<TResult> {
    public async Task<TResult> Handle(TQuery query, CancellationToken cancellationToken = default) {
        var stopwatch = Stopwatch.StartNew();
        var result = await next.Handle(query, cancellationToken)
                .ConfigureAwait(false);
        // Stopping here keeps logging cost out of the measured time.
        stopwatch.Stop();

        if (logger?.IsEnabled(LogLevel.Information) ?? false)
            logger.LogInformation(
                "Query {QueryName} ejecutado en {ElapsedMilliseconds} ms",
                typeof(TQuery).Name,
                stopwatch.ElapsedMilliseconds
            );

        return result;
    }
}
