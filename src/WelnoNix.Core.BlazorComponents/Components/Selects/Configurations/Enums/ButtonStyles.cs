/*
 * Select button styles; Light is both the default value and DropDownSelectDefaults' choice.
 */
namespace WelnoNix.Core.BlazorComponents.Components.Selects.Configurations.Enums;

public enum ButtonStyles
{
    Light,
    Primary,
    Info,
    Success,
    Warning,
    Danger,
    Custom
}
