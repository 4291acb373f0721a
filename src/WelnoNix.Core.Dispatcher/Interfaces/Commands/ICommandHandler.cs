/*
 * Contract for handling a command whose declared result type matches TResult.
 */
namespace WelnoNix.Core.Dispatcher.Interfaces.Commands;

public interface ICommandHandler<TCommand, TResult>
        where TCommand : ICommand<TResult> {
    Task<TResult> Handle(TCommand command, CancellationToken cancellationToken = default);
}
