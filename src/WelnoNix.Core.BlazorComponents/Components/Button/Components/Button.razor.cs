/*
 * Renders one HTML button whose type, CSS classes and inline style are computed on every render.
 * BuildRenderTree asks GetButtonType, GetButtonClass and GetStyle for the attribute values and
 * passes Onclick and Disabled straight through. When ChildContent is set, it replaces the Text
 * label. The generated class list follows Bootstrap naming: ButtonStyle picks the color, and the
 * soft and outline flags pick a variant of it.
 */
using WelnoNix.Core.BlazorComponents.Components.Button.Configurations.Enums;
using WelnoNix.Core.BlazorComponents.Helpers;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.CompilerServices;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.RenderTree;
using Microsoft.AspNetCore.Components.Routing;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.Components.Web.Virtualization;
using Microsoft.JSInterop;
using System;

namespace WelnoNix.Core.BlazorComponents.Components.Button.Components
{
    public class Button : ComponentBase
    {
        #region Parameters
        [Parameter]
        public ButtonStyle ButtonStyle { get; set; }

        [Parameter]
        public bool UseSoftStyle { get; set; }

        [Parameter]
        public bool UseOutlineStyle { get; set; }

        [Parameter]
        public ButtonType ButtonType { get; set; }

        [Parameter]
        public EventCallback Onclick { get; set; }

        [Parameter]
        public bool Disabled { get; set; }

        [Parameter]
        public RenderFragment? ChildContent { get; set; }

        [Parameter]
        public string? Class { get; set; }

        [Parameter]
        public string? Style { get; set; }

        [Parameter]
        public bool UseCustomStyleOnly { get; set; }

        [Parameter]
        public string Text { get; set; } = "Aceptar";
        #endregion Parameters

        #region Overrides

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "button");
            builder.AddAttribute(1, "type", GetButtonType(this.ButtonType));
            builder.AddAttribute(2, "class", GetButtonClass());
            builder.AddAttribute(3, "style", GetStyle());
            builder.AddAttribute(4, "onclick", this.Onclick);
            // A false value makes the renderer leave the disabled attribute out of the markup
            // rather than writing disabled="false".
            builder.AddAttribute(5, "disabled", this.Disabled);

            // The two branches use different sequence numbers (6 and 7), so switching between text
            // and fragment replaces the frame instead of updating it.
            if (this.ChildContent == null)
            {
                builder.AddContent(6, this.Text);
            }
            else
            {
                builder.AddContent(7, this.ChildContent);
            }

            builder.CloseElement();
        }

        #endregion Overrides

        #region Methods

        private string GetButtonClass()
        {
            // Usar solo la clase personalizada sin ninguna otra clase
            if (UseCustomStyleOnly && !string.IsNullOrEmpty(Class))
            {
                return Class;
            }

            // Together with the check above, any non-empty Class is returned on its own whatever
            // UseCustomStyleOnly holds, so the generated classes appear only when Class is null or
            // empty.
            if (!string.IsNullOrEmpty(Class) && !UseCustomStyleOnly)
            {
                return Class;
            }

            var defaultClasses = "btn btn-sm";
            var bsStyleClass = ButtonStyle switch
            {
                ButtonStyle.Primary => "btn-primary",
                ButtonStyle.Secondary => "btn-secondary",
                ButtonStyle.Success => "btn-success",
                ButtonStyle.Danger => "btn-danger",
                ButtonStyle.Warning => "btn-warning",
                ButtonStyle.Info => "btn-info",
                ButtonStyle.Light => "btn-light",
                ButtonStyle.Dark => "btn-dark",
                ButtonStyle.Link => "btn-link",
                _ => "btn-primary",
            };

            // Soft wins over outline when both flags are set. Example: Danger with only
            // UseOutlineStyle turns "btn-danger" into "btn-outline-danger".
            var bsStyle = UseSoftStyle ? bsStyleClass + "-soft" : UseOutlineStyle ? "btn-outline-" + bsStyleClass.Replace("btn-", "") : bsStyleClass;
            // The text color always comes from the base style, not the variant, so the Danger
            // outline case returns "btn btn-sm btn-outline-danger text-danger ml-1 col-md-3".
            var textBsStyle = "text-" + bsStyleClass.Replace("btn-", "");

            return $"{defaultClasses} {bsStyle} {textBsStyle} ml-1 col-md-3";
        }

        private string GetStyle()
        {
            // Usar solo el estilo personalizado sin ningún estilo por defecto
            if (UseCustomStyleOnly)
            {
                return Style ?? "";
            }

            // A caller's Style is appended after these rules, so its declarations win over
            // duplicates; Style "margin-right: 0" yields "margin-right: 4px; max-width:
            // fit-content; margin-right: 0".
            var paddingCss = $"margin-right: 4px; max-width: fit-content";

            if (!string.IsNullOrEmpty(Style))
            {
                return paddingCss + "; " + Style;
            }
            else
            {
                return paddingCss;
            }
        }

        /// <summary>
        /// Unknown values map to "button", the same as Action, so only Submit yields a submitting
        /// button.
        /// </summary>
        public string GetButtonType(ButtonType buttonType)
        {

            return buttonType switch
            {
                ButtonType.Submit => "submit",
                ButtonType.Action => "button",
                _ => "button",
            };
        }
        #endregion Methods
    }
}
