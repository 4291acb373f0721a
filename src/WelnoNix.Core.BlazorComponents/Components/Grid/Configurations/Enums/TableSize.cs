/*
 * Grid table size options; Normal is the enum's default value.
 */
namespace WelnoNix.Core.BlazorComponents.Components.Grid.Configurations.Enums;

public enum TableSize
{
    Normal,
    Compact,
    ExtraCompact
}
