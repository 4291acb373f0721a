/*
 * Gives controller base classes access to request dispatching. One constructor takes a combined
 * IDispatcher and leaves the command and query fields null. The other wraps separate command and
 * query dispatchers in a DefaultDispatcher and also keeps each one. Subclasses can therefore rely
 * on Dispatcher either way, but on the specific fields only after the second constructor.
 */
using WelnoNix.Core.Dispatcher.Dispatchers;
using WelnoNix.Core.Dispatcher.Interfaces.Dispatchers;

namespace WelnoNix.Core.Dispatcher.Abstractions;

public abstract class ControllerDispatcher {
    protected ICommandDispatcher CommandDispatcher;
    protected IQueryDispatcher QueryDispatcher;
    protected IDispatcher Dispatcher;

    protected ControllerDispatcher(IDispatcher dispatcher) {
        Dispatcher = dispatcher ?? throw new ArgumentNullException(nameof(dispatcher));
    }

    protected ControllerDispatcher(
            ICommandDispatcher commandDispatcher,
            IQueryDispatcher queryDispatcher)
            : this(CreateDispatcher(commandDispatcher, queryDispatcher)) {
        CommandDispatcher = commandDispatcher ?? throw new ArgumentNullException(nameof(commandDispatcher));
        QueryDispatcher = queryDispatcher ?? throw new ArgumentNullException(nameof(queryDispatcher));
    }

    /// <summary>
    /// The this(...) chain runs this method before the constructor body, so a null argument raises
    /// ArgumentNullException here first.
    /// </summary>
    static DefaultDispatcher CreateDispatcher(
            ICommandDispatcher commandDispatcher,
            IQueryDispatcher queryDispatcher) {
        ArgumentNullException.ThrowIfNull(commandDispatcher);
        ArgumentNullException.ThrowIfNull(queryDispatcher);

        return new DefaultDispatcher(commandDispatcher, queryDispatcher);
    }
}
