/*
 * Renders a form's accept and cancel pair as two Button components. The accept button takes the
 * primary style and a configurable type, Submit by default. Cancel is fixed to the secondary style
 * and the Action type, so by default only accept is a Submit button.
 */
using WelnoNix.Core.BlazorComponents.Components.Button.Configurations.Enums;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace WelnoNix.Core.BlazorComponents.Components.Button.Components
{
    /// <summary>
    /// Botones de aceptar y cancelar de un formulario.
    /// </summary>
    public class ButtonForm : ComponentBase
    {
        #region Parameters
        [Parameter]
        public string AcceptTextButton { get; set; } = "Aceptar";

        [Parameter]
        public ButtonType AcceptButtonType { get; set; } = ButtonType.Submit;

        [Parameter]
        public EventCallback AcceptEvent { get; set; }

        [Parameter]
        public string CancelTextButton { get; set; } = "Cancelar";

        [Parameter]
        public EventCallback Cancel { get; set; }
        #endregion Parameters

        #region Overrides
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<Button>(0);
            // Parameters are passed by name as strings, so each must match a Button parameter
            // exactly. A mismatch only shows up when the component renders.
            builder.AddComponentParameter(1, "ButtonStyle", ButtonStyle.Primary);
            builder.AddComponentParameter(2, "ButtonType", this.AcceptButtonType);
            builder.AddComponentParameter(3, "Onclick", this.AcceptEvent);
            builder.AddComponentParameter(4, "Text", this.AcceptTextButton);
            builder.CloseComponent();

            // Sequence numbers continue from 5 instead of restarting, so each frame keeps its own
            // fixed position when the render tree is diffed.
            builder.OpenComponent<Button>(5);
            builder.AddComponentParameter(6, "ButtonStyle", ButtonStyle.Secondary);
            builder.AddComponentParameter(7, "ButtonType", ButtonType.Action);
            builder.AddComponentParameter(8, "Onclick", this.Cancel);
            builder.AddComponentParameter(9, "Text", this.CancelTextButton);
            builder.CloseComponent();
        }
        #endregion Overrides
    }
}
