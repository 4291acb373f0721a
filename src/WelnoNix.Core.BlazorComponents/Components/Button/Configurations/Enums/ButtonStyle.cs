/*
 * Color styles for Button; ButtonForm uses Primary and Secondary.
 */
namespace WelnoNix.Core.BlazorComponents.Components.Button.Configurations.Enums;

public enum ButtonStyle
{
    Primary,
    Secondary,
    Success,
    Danger,
    Warning,
    Info,
    Light,
    Dark,
    Link
}
