/*
 * Guards a command handler with a validator. A request that fails validation raises
 * ValidationException carrying the validator's failures, and only a passing request reaches the
 * wrapped handler.
 */
using WelnoNix.Core.Dispatcher.Interfaces.Commands;
using WelnoNix.Core.Entities.Exceptions;
using WelnoNix.Core.Validators.Interfaces;

namespace WelnoNix.Core.Dispatcher.Behaviors;

internal class ValidationBehavior<TRequest, TResult>(
        ICommandHandler<TRequest, TResult> next,
        IValidator<TRequest> validator
    ) : ICommandHandler<TRequest, TResult>
        where TRequest : ICommand<TResult> {
    public async Task<TResult> Handle(TRequest request, CancellationToken cancellationToken = default) {
        // A null validator lets every request through.
        if (validator is not null && !validator.Validate(request)) {
            throw new ValidationException(validator.Failures);
        }

        return await next.Handle(request, cancellationToken)
                .ConfigureAwait(false);
    }
}
