/*
 * Renders the IToastService messages as a fixed stack of Bootstrap toasts, each with a title, a
 * close button and a body. It subscribes to OnChange when initialized and re-renders on each
 * change, then unsubscribes on Dispose. Clicking close removes that message through the service,
 * which raises OnChange and redraws the list.
 */
using WelnoNix.Core.BlazorComponents.Components.Toast.Interface;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace WelnoNix.Core.BlazorComponents.Components.Toast.Components;

/// <summary>
/// Muestra los mensajes que recibe el <see cref="IToastService"/>.
/// </summary>
public class ToastContainer : ComponentBase, IDisposable
{
    [Inject]
    protected IToastService ToastService { get; set; } = default!;

    protected override void OnInitialized()
    {
        ToastService.OnChange += Refresh;
    }

    /// <summary>
    /// InvokeAsync runs the re-render on the renderer's context, whichever thread raised OnChange.
    /// The returned task is discarded.
    /// </summary>
    private void Refresh() => _ = InvokeAsync(StateHasChanged);

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "toast-container position-fixed top-0 end-0 p-3");
        foreach (var toast in ToastService.Toasts)
        {
            builder.OpenElement(2, "div");
            // Every toast gets the danger style, which fits ShowError, the only adding method
            // IToastService declares.
            builder.AddAttribute(3, "class", "toast show text-bg-danger");
            builder.AddAttribute(4, "role", "alert");
            builder.OpenElement(5, "div");
            builder.AddAttribute(6, "class", "toast-header");
            builder.OpenElement(7, "strong");
            builder.AddAttribute(8, "class", "me-auto");
            builder.AddContent(9, toast.Title);
            builder.CloseElement();
            builder.OpenElement(10, "button");
            builder.AddAttribute(11, "type", "button");
            builder.AddAttribute(12, "class", "btn-close");
            builder.AddAttribute(13, "aria-label", "Cerrar");
            // The lambda captures this iteration's toast, so each close button removes its own
            // message.
            builder.AddAttribute(14, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ToastService.Remove(toast)));
            builder.CloseElement();
            builder.CloseElement();
            builder.OpenElement(15, "div");
            builder.AddAttribute(16, "class", "toast-body");
            builder.AddContent(17, toast.Message);
            builder.CloseElement();
            builder.CloseElement();
        }
        builder.CloseElement();
    }

    public void Dispose()
    {
        // Unsubscribing stops the service from calling Refresh on a component that is gone.
        ToastService.OnChange -= Refresh;
    }
}
