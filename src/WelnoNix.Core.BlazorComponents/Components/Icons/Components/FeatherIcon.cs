using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace WelnoNix.Core.BlazorComponents.Components.Icons.Components;

/// <summary>
/// Base de los iconos Feather. El trazo de cada icono no está en el repositorio: se dibuja un svg vacío
/// con el tamaño, color, grosor y clase pedidos, como marcador de posición.
/// </summary>
public abstract class FeatherIcon : ComponentBase
{
    [Parameter] public int Size { get; set; } = 24;
    [Parameter] public string Color { get; set; } = "currentColor";
    [Parameter] public float StrokeWidth { get; set; } = 2f;
    [Parameter] public string? CssClass { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "svg");
        builder.AddAttribute(1, "xmlns", "http://www.w3.org/2000/svg");
        builder.AddAttribute(2, "width", Size);
        builder.AddAttribute(3, "height", Size);
        // The fixed 24-unit viewBox lets Size scale the icon without changing its drawing
        // coordinates.
        builder.AddAttribute(4, "viewBox", "0 0 24 24");
        builder.AddAttribute(5, "fill", "none");
        builder.AddAttribute(6, "stroke", Color);
        // Invariant culture keeps the dot, so 1.5 never renders as "1,5" under a comma culture.
        builder.AddAttribute(7, "stroke-width", StrokeWidth.ToString(System.Globalization.CultureInfo.InvariantCulture));
        builder.AddAttribute(8, "class", CssClass);
        builder.CloseElement();
    }
}
