using WelnoNix.Core.Dispatcher.Interfaces.Requests;

namespace WelnoNix.Core.Dispatcher.Interfaces.Dispatchers;

/// <summary>
///     Interface for request dispatcher.
/// </summary>
public interface IDispatcher {
    /// <summary>
    ///     Send request to request handler.
    /// </summary>
    /// <param name="request">Request instance.</param>
    /// <param name="cancellationToken">Cancellation token.</param>
    /// <typeparam name="TResult">Result of the request.</typeparam>
    Task<TResult> Send<TResult>(IRequest<TResult> request, CancellationToken cancellationToken = default);
}
