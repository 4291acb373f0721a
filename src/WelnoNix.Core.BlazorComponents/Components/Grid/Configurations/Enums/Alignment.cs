/*
 * Grid alignment options; NotSet is the enum's default value.
 */
namespace WelnoNix.Core.BlazorComponents.Components.Grid.Configurations.Enums;

public enum Alignment
{
    NotSet,
    Left,
    Center,
    Right
}
