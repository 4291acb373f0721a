/*
 * Marker interface over IRequest for commands, adding no members.
 */
using WelnoNix.Core.Dispatcher.Interfaces.Requests;

namespace WelnoNix.Core.Dispatcher.Interfaces.Commands;

public interface ICommand<TResult> : IRequest<TResult> {
}
