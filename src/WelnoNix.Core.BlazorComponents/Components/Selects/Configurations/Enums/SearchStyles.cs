/*
 * Select search matching styles; DropDownSelectDefaults starts with Contains.
 */
namespace WelnoNix.Core.BlazorComponents.Components.Selects.Configurations.Enums;

public enum SearchStyles
{
    Contains,
    StartsWith
}
