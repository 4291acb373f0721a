/*
 * Hooks into the cascading EditContext. On each validation request it clears its own messages and
 * resolves IValidator<T> for the model's runtime type from the service provider. It then runs
 * Validate by reflection, adds each failure to the field named by its PropertyName, and notifies
 * the form. When no validator is registered for the type, this component adds no messages.
 */
using WelnoNix.Core.Entities.Exceptions.Interfaces;
using WelnoNix.Core.Validators.Interfaces;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;

namespace WelnoNix.Core.BlazorComponents.Components.Validators.Blazor.Validator;

/// <summary>
/// Valida el modelo del <see cref="EditForm"/> con el <see cref="IValidator{T}"/> registrado por AddValidators
/// y deja cada falla en su campo, en los mensajes de validación del <see cref="EditContext"/>.
/// </summary>
public class RuleValidator : ComponentBase, IDisposable
{
    [CascadingParameter]
    private EditContext CurrentEditContext { get; set; } = default!;

    [Inject]
    private IServiceProvider ServiceProvider { get; set; } = default!;

    private ValidationMessageStore? messages;

    protected override void OnInitialized()
    {
        // The store is bound to this EditContext, so Clear removes only the messages this
        // component added.
        messages = new ValidationMessageStore(CurrentEditContext);
        CurrentEditContext.OnValidationRequested += ValidationRequested;
    }

    private void ValidationRequested(object? sender, ValidationRequestedEventArgs e)
    {
        messages!.Clear();

        var model = CurrentEditContext.Model;
        // The generic type is built at runtime because the model type is only known then. For
        // example, a CreateProductCommand model resolves IValidator<CreateProductCommand>.
        var validatorType = typeof(IValidator<>).MakeGenericType(model.GetType());
        var validator = ServiceProvider.GetService(validatorType);

        if (validator is not null && !(bool)validatorType.GetMethod(nameof(IValidator<object>.Validate))!.Invoke(validator, [model])!)
        {
            // Failures is read only after Validate returned false, and its value must be a
            // List<IFailure> for this cast to succeed.
            var failures = (List<IFailure>)validatorType.GetProperty(nameof(IValidator<object>.Failures))!.GetValue(validator)!;
            foreach (var failure in failures)
                messages.Add(CurrentEditContext.Field(failure.PropertyName), failure.ErrorMessage);
        }

        // This notification runs even when nothing failed, so fields cleared above redraw without
        // their old messages.
        CurrentEditContext.NotifyValidationStateChanged();
    }

    public void Dispose()
    {
        CurrentEditContext.OnValidationRequested -= ValidationRequested;
    }
}
