using WelnoNix.Core.Dispatcher.Interfaces.Queries;

namespace WelnoNix.Core.Dispatcher.Interfaces.Dispatchers;

/// <summary>
///     Interface for query dispatcher.
/// </summary>
public interface IQueryDispatcher {
    /// <summary>
    ///     Query query to query handler.
    /// </summary>
    /// <param name="query">Query instance.</param>
    /// <param name="cancellationToken">Cancellation token.</param>
    /// <typeparam name="TResult">Query result.</typeparam>
    Task<TResult> Query<TResult>(IQuery<TResult> query, CancellationToken cancellationToken = default);
}
