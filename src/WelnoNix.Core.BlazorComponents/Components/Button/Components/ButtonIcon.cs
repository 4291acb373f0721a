/*
 * Renders an icon-only Button inside a span whose title gives hover help. The icon fragment
 * becomes the Button's child content. Style and type are fixed to Primary and Action; only the
 * soft style and the click callback pass through.
 */
using WelnoNix.Core.BlazorComponents.Components.Button.Configurations.Enums;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace WelnoNix.Core.BlazorComponents.Components.Button.Components
{
    /// <summary>
    /// Botón de acción que muestra un icono, con su título como ayuda.
    /// </summary>
    public class ButtonIcon : ComponentBase
    {
        #region Parameters
        [Parameter]
        public string? Title { get; set; }

        [Parameter]
        public bool UseSoftStyle { get; set; }

        [Parameter]
        public EventCallback Onclick { get; set; }

        [Parameter]
        public RenderFragment? Icon { get; set; }
        #endregion Parameters

        #region Overrides
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "span");
            // The title sits on the wrapping span rather than on Button. A null Title leaves the
            // attribute out.
            builder.AddAttribute(1, "title", this.Title);
            builder.OpenComponent<Button>(2);
            builder.AddComponentParameter(3, "ButtonStyle", ButtonStyle.Primary);
            builder.AddComponentParameter(4, "ButtonType", ButtonType.Action);
            builder.AddComponentParameter(5, "UseSoftStyle", this.UseSoftStyle);
            builder.AddComponentParameter(6, "Onclick", this.Onclick);
            builder.AddComponentParameter(7, "ChildContent", this.Icon);
            builder.CloseComponent();
            builder.CloseElement();
        }
        #endregion Overrides
    }
}
