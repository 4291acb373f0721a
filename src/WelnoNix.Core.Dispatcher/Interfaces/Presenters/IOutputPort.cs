/*
 * Presenter contract: receives a result asynchronously, exposes output as object.
 */
namespace WelnoNix.Core.Dispatcher.Interfaces.Presenters;

public interface IOutputPort<TResult> {
    Task HandleResult(TResult result);

    object Result { get; }
}
