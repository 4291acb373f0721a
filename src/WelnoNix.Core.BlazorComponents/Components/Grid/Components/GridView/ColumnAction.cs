/*
 * Renders one dropdown menu entry: a link styled as a dropdown item, holding an icon wrapper
 * followed by the action text.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace WelnoNix.Core.BlazorComponents.Components.Grid.Components.GridView;

public class ColumnAction<TItem> : ComponentBase
{
    /// <summary>
    /// EditorRequired only raises an editor warning when a value is omitted; rendering still runs
    /// with a null value.
    /// </summary>
    [Parameter, EditorRequired] public RenderFragment Icon { get; set; }
    [Parameter, EditorRequired] public string TextAcction { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        __builder.OpenElement(0, "a");
        __builder.AddAttribute(1, "class", "dropdown-item");
        __builder.AddAttribute(2, "href", "#!");
        __builder.OpenElement(3, "div");
        __builder.AddAttribute(4, "class", "dropdown-item-icon");
        __builder.AddContent(5, Icon);
        __builder.CloseElement();
        __builder.AddContent(6, TextAcction);
        __builder.CloseElement();
    }
}
