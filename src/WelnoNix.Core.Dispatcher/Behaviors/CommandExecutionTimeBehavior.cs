/*
 * Decorates a command handler to time it. It starts a stopwatch, awaits the wrapped handler, then
 * logs the command type name and elapsed milliseconds at Information level. The handler's result
 * is returned unchanged.
 */
using WelnoNix.Core.Dispatcher.Interfaces.Commands;
using Microsoft.Extensions.Logging;
using System.Diagnostics;

namespace WelnoNix.Core.Dispatcher.Behaviors;

public sealed class CommandExecutionTimeBehavior<TRequest, TResult>(
        ICommandHandler<TRequest, TResult> next,
        ILogger<CommandExecutionTimeBehavior<TRequest, TResult>?> logger
    ) : ICommandHandler<TRequest, TResult>
        where TRequest : ICommand<TResult> {
    public async Task<TResult> Handle(TRequest request, CancellationToken cancellationToken = default) {
        var stopwatch = Stopwatch.StartNew();
        var result = await next.Handle(request, cancellationToken)
                .ConfigureAwait(false);
        stopwatch.Stop();

        // A null logger or disabled level skips the log. If the handler throws, the exception
        // leaves before this point and nothing is logged.
        if (logger?.IsEnabled(LogLevel.Information) ?? false)
            logger.LogInformation(
                "Command {CommandName} ejecutado en {ElapsedMilliseconds} ms",
                typeof(TRequest).Name,
                stopwatch.ElapsedMilliseconds
            );

        return result;
    }
}
