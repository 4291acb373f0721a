/*
 * Empty marker whose only content is the result type TResult.
 */
namespace WelnoNix.Core.Dispatcher.Interfaces.Requests;

public interface IRequest<TResult> {
}
