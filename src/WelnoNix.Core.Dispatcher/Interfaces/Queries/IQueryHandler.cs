/*
 * Contract for answering a query typed to its declared result.
 */
namespace WelnoNix.Core.Dispatcher.Interfaces.Queries;

public interface IQueryHandler<TQuery, TResult> where TQuery : IQuery<TResult> {
    Task<TResult> Handle(TQuery query, CancellationToken cancellationToken = default);
}
