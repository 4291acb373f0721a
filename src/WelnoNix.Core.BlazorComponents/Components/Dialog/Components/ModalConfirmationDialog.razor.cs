/*
 * Renders a confirmation dialog with a header, a body form and yes/no buttons, but only while Show
 * is true, and animates its own closing. Close adds a hidden CSS class, waits, sets Show to false
 * and reports it through ShowChanged so a parent bound to Show follows, then clears the class for
 * the next opening. The yes button only raises OnYesAction and does not call Close, so closing
 * after a yes is left to the parent through Show.
 */
using WelnoNix.Core.BlazorComponents.Components.Button.Components;
using WelnoNix.Core.BlazorComponents.Components.Button.Configurations.Enums;
using WelnoNix.Core.BlazorComponents.Components.Dialog.Configurations.Enums;
using WelnoNix.Core.BlazorComponents.Helpers;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace WelnoNix.Core.BlazorComponents.Components.Dialog.Components
{
    public class ModalConfirmationDialog : ComponentBase
    {
        #region Parameters

        /// <summary>
        /// Not a parameter: each instance takes its value from IdentifierGenerator.GenerateNewId
        /// and writes it as the inner dialog element's id.
        /// </summary>
        public string Id { get; set; } = IdentifierGenerator.GenerateNewId;

        [Parameter]
        public DialogSize Size { get; set; } = DialogSize.Small;

        [Parameter]
        public string YesTextButton { get; set; } = "Sí";

        [Parameter]
        public string NoTextButton { get; set; } = "No";

        [Parameter]
        public EventCallback OnYesAction { get; set; }

        [Parameter]
        public RenderFragment? IconHeader { get; set; }

        [Parameter]
        public string? Title { get; set; }

        [Parameter]
        public RenderFragment? HeaderTemplate { get; set; }

        [Parameter]
        [EditorRequired]
        public RenderFragment? BodyTemplate { get; set; }

        [Parameter]
        [EditorRequired]
        public bool Show { get; set; }

        [Parameter]
        public EventCallback<bool> ShowChanged { get; set; }

        #endregion Parameters

        #region Variables

        /// <summary>
        /// Holds "dialog-confirm-hidden" only while Close runs; it is appended to both the
        /// container and the dialog classes.
        /// </summary>
        private string CssHidden = "";

        #endregion Variables

        #region Overrides

        protected override async Task OnInitializedAsync()
        {
            ResetCss();
            await base.OnInitializedAsync();
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            if (!this.Show)
            {
                return;
            }

            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "dialog-confirm-container " + this.CssHidden);

            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "id", this.Id);
            builder.AddAttribute(4, "class", "dialog-confirm " + GetSize(this.Size) + " " + this.CssHidden);

            builder.OpenElement(5, "div");
            builder.AddAttribute(6, "class", "dialog-confirm-title");

            // A HeaderTemplate replaces the icon and title, but the close button below is rendered
            // in either case.
            if (this.HeaderTemplate != null)
            {
                builder.AddContent(7, this.HeaderTemplate);
            }
            else
            {
                builder.OpenElement(8, "div");
                builder.AddAttribute(9, "class", "icon");
                builder.AddContent(10, this.IconHeader);
                builder.CloseElement();

                builder.OpenElement(11, "h2");
                builder.AddContent(12, this.Title);
                builder.CloseElement();
            }

            builder.OpenElement(13, "button");
            builder.AddAttribute(14, "class", "close-button");
            builder.AddAttribute(15, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Close));
            builder.AddContent(16, "✖");
            builder.CloseElement();

            builder.CloseElement();

            // The body sits in a plain form element, not an EditForm, so no model binding or
            // validation is set up here.
            builder.OpenElement(17, "form");
            builder.AddAttribute(18, "class", "dialog-confirm-body");
            builder.AddContent(19, this.BodyTemplate);
            builder.CloseElement();

            builder.OpenElement(20, "div");
            builder.AddAttribute(21, "class", "dialog-confirm-buttons");

            // Both callbacks use this component as receiver, so it re-renders after each handler;
            // Cancel and the close button both run Close.
            builder.OpenComponent<ButtonForm>(22);
            builder.AddComponentParameter(23, "AcceptTextButton", this.YesTextButton);
            builder.AddComponentParameter(24, "AcceptButtonType", ButtonType.Action);
            builder.AddComponentParameter(25, "AcceptEvent", EventCallback.Factory.Create(this, this.OnYesAction));
            builder.AddComponentParameter(26, "CancelTextButton", this.NoTextButton);
            builder.AddComponentParameter(27, "Cancel", EventCallback.Factory.Create(this, Close));
            builder.CloseComponent();

            builder.CloseElement();

            builder.CloseElement();
            builder.CloseElement();
        }

        #endregion Overrides

        #region Methods

        private void ResetCss()
        {
            this.CssHidden = "";
        }

        public async Task Close()
        {
            this.CssHidden = "dialog-confirm-hidden";
            // When Close runs from a click on this component, the render after this first await
            // shows the hidden class during the wait, before Show turns false and the markup is
            // removed.
            await Task.Delay(120);

            this.Show = false;

            if (ShowChanged.HasDelegate)
            {
                // Without a bound handler, only this instance's Show changes.
                await ShowChanged.InvokeAsync(Show);
            }

            // The class is cleared after a second pause so a later opening starts without it; Show
            // is already false, so this render outputs nothing.
            await Task.Delay(100);
            ResetCss();
            StateHasChanged();
        }

        /// <summary>
        /// Unknown sizes fall back to "small", the same as the default Size.
        /// </summary>
        private static string GetSize(DialogSize size)
        {

            return size switch
            {
                DialogSize.Regular => "regular",
                DialogSize.Large => "large",
                DialogSize.ExtraLarge => "extra-large",
                DialogSize.Small => "small",
                _ => "small",
            };
        }

        #endregion Methods
    }
}
