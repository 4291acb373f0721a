/*
 * Marker interface over IRequest for queries, adding no members.
 */
using WelnoNix.Core.Dispatcher.Interfaces.Requests;

namespace WelnoNix.Core.Dispatcher.Interfaces.Queries;

public interface IQuery<TResult> : IRequest<TResult> {
}
