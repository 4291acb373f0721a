/*
 * Contract for a message list that raises OnChange when messages are shown or removed.
 */
namespace WelnoNix.Core.BlazorComponents.Components.Toast.Interface;

public record ToastMessage(string Title, string Message);

public interface IToastService
{
    event Action? OnChange;

    IReadOnlyList<ToastMessage> Toasts { get; }

    void ShowError(string title, string message);

    void Remove(ToastMessage toast);
}
