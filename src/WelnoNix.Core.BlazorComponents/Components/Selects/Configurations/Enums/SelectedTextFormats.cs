/*
 * Ways the select shows its choices; DropDownSelectDefaults starts with Values.
 */
namespace WelnoNix.Core.BlazorComponents.Components.Selects.Configurations.Enums;

public enum SelectedTextFormats
{
    Values,
    Count,
    CountGreaterThan,
    Static
}
