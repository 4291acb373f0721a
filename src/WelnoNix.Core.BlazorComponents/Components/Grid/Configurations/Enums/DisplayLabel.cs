/*
 * Grid label casing options; Normal is the enum's default value.
 */
namespace WelnoNix.Core.BlazorComponents.Components.Grid.Configurations.Enums;

public enum DisplayLabel
{
    Normal,
    Uppercase,
    Lowercase,
    PascalCase,
    CamelCase
}
