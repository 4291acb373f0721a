/*
 * Renders a row of three icon buttons, Agregar, Exportar a Excel and Refrescar. Each button calls
 * a private handler that raises the matching EventCallback when the parent bound one. Otherwise
 * the handler shows an error toast saying the action is not defined, so an unbound button still
 * gives feedback.
 */
using WelnoNix.Core.BlazorComponents.Components.Button.Components;
using WelnoNix.Core.BlazorComponents.Components.Icons.Components;
using WelnoNix.Core.BlazorComponents.Components.Toast.Interface;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace WelnoNix.Core.BlazorComponents.Components.Grid.Components.Tools
{
    public class ToolBox : ComponentBase
    {

        [Inject]
        protected IToastService ToastService { get; set; }


        #region Parametros, Propiedades, Campos Privados


        [Parameter]
        public EventCallback OnReload { get; set; }

        [Parameter]
        public EventCallback OnCreate { get; set; }

        [Parameter]
        public EventCallback OnExportToExcel { get; set; }

        #endregion

        #region Metodos Privados

        private async Task ExportToExcel()
        {
            // HasDelegate is false when the parent bound no handler; the null-conditional call
            // then shows nothing if ToastService is null.
            if (OnExportToExcel.HasDelegate)
            {
                await OnExportToExcel.InvokeAsync();
            }
            else{
                ToastService?.ShowError("Exportar a Excel", $"No se ha definido la acción de exportación a Excel.");
            }
        }

        private async Task Create()
        {
            if (OnCreate.HasDelegate)
            {
                await OnCreate.InvokeAsync();
            }
            else{
                ToastService?.ShowError("Crear", $"No se ha definido la acción de crear.");
            }
        }

        private async Task Reload()
        {
            if (OnReload.HasDelegate)
            {
                await OnReload.InvokeAsync();
            }
            else
            {
                ToastService?.ShowError("Recargar", $"No se ha definido la acción de recargar.");
            }
        }


        #endregion

        #region Renderizado

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // Buttons are laid out in fixed order; sequence numbers 2, 4 and 6 open each helper's
            // region.
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "row toolbox");
            AddToolButton(builder, 2, "Agregar", Create, typeof(FeatherPlusSquare));
            builder.AddMarkupContent(3, "\r\n    ");
            AddToolButton(builder, 4, "Exportar a Excel", ExportToExcel, typeof(FeatherExcel));
            builder.AddMarkupContent(5, "\r\n    ");
            AddToolButton(builder, 6, "Refrescar", Reload, typeof(FeatherRefreshCcw));
            builder.CloseElement();
        }

        /// <summary>
        /// Adds one ButtonIcon inside its own region so the helper's fixed sequence numbers 0 to 4
        /// repeat safely for every call. Parameters are passed by name as strings, so they must
        /// match ButtonIcon's parameter names, which the compiler does not check.
        /// </summary>
        private void AddToolButton(RenderTreeBuilder builder, int sequence, string title, Func<Task> action, Type iconType)
        {
            builder.OpenRegion(sequence);
            builder.OpenComponent<ButtonIcon>(0);
            builder.AddComponentParameter(1, "Title", title);
            builder.AddComponentParameter(2, "UseSoftStyle", true);
            // Binding with this as receiver re-renders the ToolBox once the handler's task
            // completes.
            builder.AddComponentParameter(3, "Onclick", EventCallback.Factory.Create(this, action));
            // The icon fragment captures iconType and builds that component with fixed color, size
            // and stroke; it runs when ButtonIcon renders it.
            builder.AddComponentParameter(4, "Icon", (RenderFragment)(iconBuilder =>
            {
                iconBuilder.OpenComponent(0, iconType);
                iconBuilder.AddComponentParameter(1, "Color", "CurrentColor");
                iconBuilder.AddComponentParameter(2, "Size", 16);
                iconBuilder.AddComponentParameter(3, "StrokeWidth", 2.5f);
                iconBuilder.CloseComponent();
            }));
            builder.CloseComponent();
            builder.CloseRegion();
        }

        #endregion


    }
}
