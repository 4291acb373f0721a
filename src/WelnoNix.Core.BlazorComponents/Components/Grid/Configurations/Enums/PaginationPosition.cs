/*
 * Grid pagination placements; Bottom is the only one.
 */
namespace WelnoNix.Core.BlazorComponents.Components.Grid.Configurations.Enums;

public enum PaginationPosition
{
    Bottom
}
