/*
 * Keeps toast messages in a list and raises OnChange after each add or remove. Toasts exposes that
 * same list read-only.
 */
using WelnoNix.Core.BlazorComponents.Components.Toast.Interface;

namespace WelnoNix.Core.BlazorComponents.Components.Toast.Services;

public class ToastService : IToastService
{
    private readonly List<ToastMessage> toasts = [];

    public event Action? OnChange;

    public IReadOnlyList<ToastMessage> Toasts => toasts;

    public void ShowError(string title, string message)
    {
        toasts.Add(new ToastMessage(title, message));
        OnChange?.Invoke();
    }

    public void Remove(ToastMessage toast)
    {
        // ToastMessage is a record, so Remove drops the first message equal by value, meaning one
        // with the same title and message.
        toasts.Remove(toast);
        OnChange?.Invoke();
    }
}
