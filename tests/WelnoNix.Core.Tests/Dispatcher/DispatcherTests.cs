/*
 * Tests of dispatcher registration and the request pipeline, built around a tiny note store. One
 * command handler and one query handler share a singleton NoteStore, a validator rejects empty
 * text, and one presenter and two controllers sit on top. Build registers all of them by scanning
 * this assembly and captures every log line in ListLoggerProvider. The tests check that commands
 * are validated, handled and logged, and that requests with no handler fail with their name in the
 * message. They also check that controllers and presenters resolve by interface and that handler
 * scanning copes with types that fail to load.
 */
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using WelnoNix.Core.Dispatcher;
using WelnoNix.Core.Dispatcher.Abstractions;
using WelnoNix.Core.Dispatcher.Interfaces.Commands;
using WelnoNix.Core.Dispatcher.Interfaces.Dispatchers;
using WelnoNix.Core.Dispatcher.Interfaces.Presenters;
using WelnoNix.Core.Dispatcher.Interfaces.Queries;
using WelnoNix.Core.Dispatcher.Interfaces.Requests;
using WelnoNix.Core.Entities.Exceptions;
using WelnoNix.Core.Validators.Abstractions;
using WelnoNix.Core.Validators.Interfaces;

namespace WelnoNix.Core.Tests.Dispatcher;

/// <summary>
/// CreateNote and CountNotes have handlers below; Unhandled is a command with no handler, and Other
/// is a bare IRequest that is neither a command nor a query.
/// </summary>
public record CreateNote(string Text) : ICommand<int>;
public record CountNotes(string Prefix) : IQuery<int>;
public record Unhandled : ICommand<int>;
public record Other : IRequest<int>;

/// <summary>
/// Registered as a singleton in Build, so both handlers and the test read and write the same list.
/// </summary>
public class NoteStore { public List<string> Notes { get; } = []; }

public class CreateNoteHandler(NoteStore store) : ICommandHandler<CreateNote, int>
{
    public Task<int> Handle(CreateNote command, CancellationToken cancellationToken = default)
    {
        store.Notes.Add(command.Text);
        // Returns the count after the add, so the first note yields 1 and the second yields 2.
        return Task.FromResult(store.Notes.Count);
    }
}

public class CountNotesHandler(NoteStore store) : IQueryHandler<CountNotes, int>
{
    public Task<int> Handle(CountNotes query, CancellationToken cancellationToken = default)
        => Task.FromResult(store.Notes.Count(n => n.StartsWith(query.Prefix)));
}

public class CreateNoteValidator : ValidatorFor<CreateNote>
{
    public CreateNoteValidator(IValidationService<CreateNote> service) : base(service)
    {
        // Empty Text fails with the display name "Texto", but the test expects the failure's
        // PropertyName to be "Text".
        AddRuleFor(c => c.Text, "Texto").WithEmpty();
    }
}

public interface INoteOutputPort : IOutputPort<int> { }

public class NotePresenter : INoteOutputPort
{
    /// <summary>
    /// Boxed as object and 0 until HandleResult stores the value.
    /// </summary>
    public object Result { get; private set; } = 0;
    public Task HandleResult(int result) { Result = result; return Task.CompletedTask; }
}

public interface INotesController { Task<int> Create(string text); Task<int> Count(string prefix); }

public class NotesController : ControllerDispatcher, INotesController
{
    public NotesController(IDispatcher dispatcher) : base(dispatcher) { }
    /// <summary>
    /// A single IDispatcher carries both commands and queries through Send.
    /// </summary>
    public Task<int> Create(string text) => Dispatcher.Send(new CreateNote(text));
    public Task<int> Count(string prefix) => Dispatcher.Send(new CountNotes(prefix));
}

/// <summary>
/// Built with separate command and query dispatchers instead of one IDispatcher.
/// </summary>
public class SplitNotesController(ICommandDispatcher commands, IQueryDispatcher queries) : ControllerDispatcher(commands, queries)
{
    public Task<int> Create(string text) => CommandDispatcher.Send(new CreateNote(text));
    /// <summary>
    /// The test expects Dispatcher to answer this query too, even though only the split dispatchers
    /// were passed in.
    /// </summary>
    public Task<int> Count(string prefix) => Dispatcher.Send(new CountNotes(prefix));
}

/// <summary>
/// Acts as its own provider and logger and records every formatted message, whatever the category
/// or level.
/// </summary>
public class ListLoggerProvider : ILoggerProvider, ILogger
{
    public List<string> Lines { get; } = [];
    public ILogger CreateLogger(string categoryName) => this;
    public IDisposable? BeginScope<TState>(TState state) where TState : notnull => null;
    public bool IsEnabled(LogLevel logLevel) => true;
    public void Log<TState>(LogLevel logLevel, EventId eventId, TState state, Exception? exception, Func<TState, Exception?, string> formatter)
        => Lines.Add(formatter(state, exception));
    public void Dispose() { }
}

public class PartlyLoadableAssembly : System.Reflection.Assembly
{
    /// <summary>
    /// Imitates an assembly that only partly loads: GetTypes throws with one good type and one null
    /// slot, and the scan must still register the good type.
    /// </summary>
    public override Type[] GetTypes() => throw new System.Reflection.ReflectionTypeLoadException([typeof(CreateNoteHandler), null], [new TypeLoadException()]);
}

public class DispatcherTests
{
    static (IServiceProvider Provider, ListLoggerProvider Log) Build()
    {
        var log = new ListLoggerProvider();
        var services = new ServiceCollection()
            .AddSingleton<NoteStore>()
            .AddLogging(b => b.AddProvider(log))
            .AddDispatcherAllServices(typeof(DispatcherTests).Assembly)
            .AddControllersWithInterfaces(typeof(DispatcherTests).Assembly)
            .AddPresenters(typeof(DispatcherTests).Assembly);
        // Services are resolved from a scope so that scoped registrations work; each call builds a
        // fresh container with an empty NoteStore.
        return (services.BuildServiceProvider().CreateScope().ServiceProvider, log);
    }

    [Fact]
    public async Task Commands_are_validated_handled_and_timed_and_queries_answered()
    {
        var (provider, log) = Build();
        var commands = provider.GetRequiredService<ICommandDispatcher>();

        // "alpha" is the first note, so the command returns 1, and CountNotes("al") counts it as
        // 1. "beta" sent through IDispatcher hits the same store and returns 2.
        Assert.Equal(1, await commands.Send(new CreateNote("alpha")));
        Assert.Equal(1, await provider.GetRequiredService<IQueryDispatcher>().Query(new CountNotes("al")));
        Assert.Equal(2, await provider.GetRequiredService<IDispatcher>().Send(new CreateNote("beta")));
        Assert.Contains(log.Lines, l => l.StartsWith("Command CreateNote ejecutado en"));
        Assert.Contains(log.Lines, l => l.Contains("CountNotes"));

        // The empty text is refused before the handler runs, so the store still holds only "alpha"
        // and "beta".
        var error = await Assert.ThrowsAsync<ValidationException>(() => commands.Send(new CreateNote("")));
        Assert.Equal("Text", Assert.Single(error.Failures).PropertyName);
        Assert.Equal(["alpha", "beta"], provider.GetRequiredService<NoteStore>().Notes);
    }

    [Fact]
    public async Task Requests_without_a_handler_are_refused_by_name()
    {
        var (provider, _) = Build();
        var dispatcher = provider.GetRequiredService<IDispatcher>();

        // A command with no registered handler and a request of an unknown kind both throw
        // InvalidOperationException naming the request type.
        var missing = await Assert.ThrowsAsync<InvalidOperationException>(() => dispatcher.Send(new Unhandled()));
        Assert.Contains("Unhandled", missing.Message);
        var unknown = await Assert.ThrowsAsync<InvalidOperationException>(() => dispatcher.Send(new Other()));
        Assert.Contains("Other", unknown.Message);
    }

    [Fact]
    public async Task Controllers_and_presenters_are_registered_by_their_interfaces()
    {
        var (provider, _) = Build();
        var controller = provider.GetRequiredService<INotesController>();
        await controller.Create("one");
        // SplitNotesController has no interface of its own, so it is built with ActivatorUtilities
        // from the provider.
        var split = ActivatorUtilities.CreateInstance<SplitNotesController>(provider);
        await split.Create("two");
        // The store now holds "one" and "two": Count("t") finds "two" and Count("o") finds "one",
        // so 1 + 1 = 2.
        Assert.Equal(2, await split.Count("t") + await controller.Count("o"));

        var presenter = provider.GetRequiredService<INoteOutputPort>();
        // The presenter is also reachable through the base IOutputPort<int>.
        Assert.IsType<NotePresenter>(provider.GetRequiredService<IOutputPort<int>>());
        await presenter.HandleResult(42);
        Assert.Equal(42, presenter.GetResult<int>());
        Assert.Equal(42, presenter.GetResult());
        // GetResult works on any object and gives null for one with no Result.
        Assert.Null(new object().GetResult());
    }

    [Fact]
    public void Handlers_are_registered_from_an_assembly_with_types_that_cannot_load()
    {
        var services = new ServiceCollection().AddHandlersDispatcherServices(new PartlyLoadableAssembly());

        // The null slot and the load error are skipped, leaving exactly one registration.
        Assert.Equal(typeof(CreateNoteHandler), Assert.Single(services).ImplementationType);
    }
}
