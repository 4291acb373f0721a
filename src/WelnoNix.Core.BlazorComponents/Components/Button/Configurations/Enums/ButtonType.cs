/*
 * Button kinds: ButtonForm accepts with Submit by default and cancels with Action.
 */
namespace WelnoNix.Core.BlazorComponents.Components.Button.Configurations.Enums;

public enum ButtonType
{
    Submit,
    Action
}
