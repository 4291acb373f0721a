/*
 * Grid sort directions; NotSet, the default value, precedes Asc and Desc.
 */
namespace WelnoNix.Core.BlazorComponents.Components.Grid.Configurations.Enums;

public enum SortDirection
{
    NotSet,
    Asc,
    Desc
}
