/*
 * Builds and runs a per-call pipeline for a command, chosen by the command's runtime type: the
 * handler, a ValidationBehavior constructed around it and an optional validator, then a
 * CommandExecutionTimeBehavior constructed around that with a logger. The command reaches the
 * outer layer's Handle through dynamic dispatch, so the generic types are fixed only at runtime.
 * Nothing is cached between calls.
 */
using WelnoNix.Core.Dispatcher.Behaviors;
using WelnoNix.Core.Dispatcher.Interfaces.Commands;
using WelnoNix.Core.Dispatcher.Interfaces.Dispatchers;
using WelnoNix.Core.Validators.Interfaces;
using Microsoft.Extensions.Logging;

using System;
using System.Threading;
using System.Threading.Tasks;

namespace WelnoNix.Core.Dispatcher.Dispatchers
{
    public class CommandDispatcher : ICommandDispatcher
    {
        private readonly IServiceProvider _serviceProvider;

        public CommandDispatcher(IServiceProvider serviceProvider)
        {
            _serviceProvider = serviceProvider;
        }

        public async Task<TResult> Send<TResult>(ICommand<TResult> command, CancellationToken cancellationToken = default)
        {
            var commandType = command.GetType();

            // For a class X implementing ICommand<int>, this requests ICommandHandler<X, int>.
            var handlerType = typeof(ICommandHandler<,>).MakeGenericType(commandType, typeof(TResult));

            object handler = _serviceProvider.GetService(handlerType)
                 ?? throw new InvalidOperationException($"No Handler found for command type {commandType.Name}");

            Type validatorType = typeof(IValidator<>).MakeGenericType(commandType);

            // When no validator is registered this is null, and that null is still handed to the
            // behavior's constructor.
            object? validator = _serviceProvider.GetService(validatorType);

            dynamic behaviorInstance = Activator.CreateInstance(typeof(ValidationBehavior<,>)
                .MakeGenericType(commandType, typeof(TResult)), handler, validator);

            var behaviorType = typeof(CommandExecutionTimeBehavior<,>).MakeGenericType(commandType, typeof(TResult));

            Type loggerType = typeof(ILogger<>).MakeGenericType(behaviorType);

            object? logger = _serviceProvider.GetService(loggerType);

            dynamic finalBehaviorInstance = Activator.CreateInstance(behaviorType, behaviorInstance, logger);

            // Casting to dynamic lets the runtime binder match Handle against the concrete command
            // type.
            return await finalBehaviorInstance.Handle((dynamic)command, cancellationToken).ConfigureAwait(false);
        }
    }
}
