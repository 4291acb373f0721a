using WelnoNix.Core.Dispatcher.Interfaces.Commands;

namespace WelnoNix.Core.Dispatcher.Interfaces.Dispatchers;

/// <summary>
///     Interface for command dispatcher.
/// </summary>
public interface ICommandDispatcher {
    /// <summary>
    ///     Send command to command handler.
    /// </summary>
    /// <param name="command">Command instance.</param>
    /// <param name="cancellationToken">Cancellation token.</param>
    /// <typeparam name="TResult">Command result.</typeparam>
    Task<TResult> Send<TResult>(ICommand<TResult> command, CancellationToken cancellationToken = default);
}
