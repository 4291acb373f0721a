/*
 * A password box with a show/hide button. It renders an InputText inside an input group and
 * switches the input type between "password" and "text" according to ShowPassword. The value is
 * bound two-way through Password and PasswordChanged. PasswordExpression is forwarded as
 * InputText's ValueExpression, which InputText requires to identify the field.
 */
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using WelnoNix.Core.BlazorComponents.Components.Icons.Components;
using System.Diagnostics.CodeAnalysis;

namespace WelnoNix.Core.BlazorComponents.Components.Input.Components
{
    public class InputPassword : ComponentBase
    {
        [Parameter]
        public string Password { get; set; }
        [Parameter]
        public EventCallback<string> PasswordChanged { get; set; }
        [Parameter]
        public string Placeholder { get; set; } = "Contraseña";
        [Parameter(CaptureUnmatchedValues = true)]
        public IDictionary<string, object>? AdditionalAttributes { get; set; }

        [Parameter]
        public Expression<Func<string?>>? PasswordExpression { get; set; }

        private bool ShowPassword;

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "input-group");
            builder.OpenComponent<InputText>(2);
            // Only this attribute and the icon depend on ShowPassword; the typed value stays when
            // the type switches.
            builder.AddComponentParameter(3, "type", ShowPassword ? "text" : "password");
            builder.AddComponentParameter(4, "class", "form-control");
            builder.AddComponentParameter(5, "placeholder", Placeholder);
            // Extra attributes given to this component are passed on to InputText, which captures
            // them and renders them on its input element.
            builder.AddMultipleAttributes(6, AdditionalAttributes);
            builder.AddComponentParameter(7, "Value", Password);
            // Changes come back through OnValueChanged instead of going straight to the parent, so
            // the local Password is updated too.
            builder.AddComponentParameter(8, "ValueChanged", EventCallback.Factory.Create<string>(this, OnValueChanged));
            builder.AddComponentParameter(9, "ValueExpression", PasswordExpression);
            builder.CloseComponent();

            builder.OpenElement(11, "button");
            builder.AddAttribute(12, "class", "btn btn-light border");
            // type="button" stops the toggle from submitting an enclosing form.
            builder.AddAttribute(13, "type", "button");
            builder.AddAttribute(14, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ToggleVisibility));
            builder.AddAttribute(15, "aria-label", "Mostrar/Ocultar contraseña");
            // The open-eye icon shows while the password is visible, and the crossed-out eye shows
            // while it is hidden.
            if (ShowPassword)
            {
                builder.OpenComponent<FeatherEye>(16);
                builder.AddComponentParameter(17, "Color", "CurrentColor");
                builder.AddComponentParameter(18, "StrokeWidth", 2f);
                builder.AddComponentParameter(19, "Size", 14);
                builder.CloseComponent();
            }
            else
            {
                builder.OpenComponent<FeatherEyeOff>(20);
                builder.AddComponentParameter(21, "Color", "CurrentColor");
                builder.AddComponentParameter(22, "StrokeWidth", 2f);
                builder.AddComponentParameter(23, "Size", 14);
                builder.CloseComponent();
            }
            builder.CloseElement();
            builder.CloseElement();
        }

        /// <summary>
        /// It is invoked through an EventCallback, so the component re-renders after the flip
        /// without an explicit StateHasChanged.
        /// </summary>
        private void ToggleVisibility()
        {
            ShowPassword = !ShowPassword;
        }

        /// <summary>
        /// Stores the new value first so this component renders it even if the parent does not pass
        /// it back, then notifies the parent.
        /// </summary>
        private Task OnValueChanged(string value)
        {
            Password = value;
            return PasswordChanged.InvokeAsync(value);
        }
    }
}
