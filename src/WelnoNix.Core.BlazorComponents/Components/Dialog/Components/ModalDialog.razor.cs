/*
 * Wraps a model form in a modal window that can be maximized, restored and closed, and renders
 * nothing while Show is false. BuildRenderTree creates an EditForm bound to Model and
 * OnValidSubmit, and BuildFormContent draws the title bar, body and accept/cancel buttons inside
 * it. The dialog cascades itself and a loading callback to the body, so nested components can call
 * Close or toggle a spinner overlay through IsInitialized. Close animates the exit with a hidden
 * CSS class before setting Show to false, whose setter reports the change through ShowChanged.
 */
using WelnoNix.Core.BlazorComponents.Components.Button.Components;
using WelnoNix.Core.BlazorComponents.Components.Button.Configurations.Enums;
using WelnoNix.Core.BlazorComponents.Components.Dialog.Configurations.Enums;
using WelnoNix.Core.BlazorComponents.Components.Validators.Blazor.Validator;
using WelnoNix.Core.BlazorComponents.Helpers;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace WelnoNix.Core.BlazorComponents.Components.Dialog.Components
{
    public class ModalDialog<TModel> : ComponentBase, IDisposable
    {
        #region Parameters

        /// <summary>
        /// Not a parameter: each instance gets one value, used as the inner dialog element's id.
        /// </summary>
        public string Id { get; set; } = IdentifierGenerator.GenerateNewId;

        [Parameter]
        [EditorRequired]
        public TModel Model { get; set; }

        [Parameter]
        public DialogSize Size { get; set; } = DialogSize.ExtraLarge;

        [Parameter]
        [EditorRequired]
        public ButtonType AcctionType { get; set; }

        [Parameter]
        public EventCallback OnValidSubmit { get; set; }

        [Parameter]
        [EditorRequired]
        public EventCallback OnCancel { get; set; }

        [Parameter]
        public EventCallback OnAction { get; set; }

        [Parameter]
        public RenderFragment? IconHeader { get; set; }

        [Parameter]
        public string? Title { get; set; }

        [Parameter]
        public string? Subtitle { get; set; }

        [Parameter]
        public string AcceptTextButton { get; set; } = "Aceptar";

        [Parameter]
        public string CancelTextButton { get; set; } = "Cancelar";

        [Parameter]
        public RenderFragment? HeaderTemplate { get; set; }

        private Action<bool> OnFinishLoading => isLoading =>
        {
            IsInitialized = !isLoading;
        };


        [Parameter]
        [EditorRequired]
        public RenderFragment? BodyTemplate { get; set; }

        /// <summary>
        /// Backed by _show so the setter can compare; ShowChanged fires only when the value really
        /// differs, including when the parent sets it as a parameter.
        /// </summary>
        [Parameter]
        [EditorRequired]
        public bool Show
        {
            get => _show;
            set
            {
                if (_show != value)
                {
                    _show = value;
                    ShowChanged.InvokeAsync(value);
                }
            }
        }

        [Parameter]
        public EventCallback<bool> ShowChanged { get; set; }

        #endregion Parameters

        #region Variables
        private string CssHidden = string.Empty;
        /// <summary>
        /// Set by the maximize and restore buttons; it picks the "maximized" or "minimized" class.
        /// </summary>
        private bool IsMaximized { get; set; }
        private bool _show;
        #endregion Variables

        #region Overrides

        protected override async Task OnInitializedAsync()
        {
            ResetCss();
            await base.OnInitializedAsync();
        }

        /// <summary>
        /// Any parameter update while the dialog is open clears the hidden class and also drops a
        /// maximized window back to its normal size.
        /// </summary>
        protected override async Task OnParametersSetAsync()
        {
            await base.OnParametersSetAsync();

            if (_show)
            {
                ResetCss();
            }
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            if (!this.Show)
            {
                return;
            }

            builder.OpenComponent<EditForm>(0);
            builder.AddComponentParameter(1, "Model", this.Model);
            // The EditContext argument is discarded, so OnValidSubmit fires without arguments once
            // EditForm finds the model valid.
            builder.AddComponentParameter(2, "OnValidSubmit", EventCallback.Factory.Create<EditContext>(this, this.OnValidSubmit));
            // The fragment ignores the EditContext and rebuilds the same markup through
            // BuildFormContent whenever the EditForm renders.
            builder.AddComponentParameter(3, "ChildContent", (RenderFragment<EditContext>)(context => formBuilder => BuildFormContent(formBuilder)));
            builder.CloseComponent();
        }

        #endregion Overrides

        #region Methods

        private void BuildFormContent(RenderTreeBuilder builder)
        {
            // Rendered with no parameters inside the EditForm, so it sits within the EditContext
            // that EditForm cascades.
            builder.OpenComponent<RuleValidator>(0);
            builder.CloseComponent();

            builder.OpenElement(1, "div");
            builder.AddAttribute(2, "class", "dialog-container " + this.CssHidden);

            builder.OpenElement(3, "div");
            builder.AddAttribute(4, "id", this.Id);
            builder.AddAttribute(5, "class", "dialog " + GetSize(this.Size) + "  " + (this.IsMaximized ? "maximized" : "minimized") + " " + this.CssHidden);

            builder.OpenElement(6, "div");
            builder.AddAttribute(7, "class", "dialog-title");

            builder.OpenElement(8, "div");
            // A HeaderTemplate replaces the icon, title and subtitle; the three window buttons are
            // drawn either way.
            if (this.HeaderTemplate != null)
            {
                builder.OpenElement(9, "div");
                builder.AddAttribute(10, "class", "header");
                builder.AddContent(11, this.HeaderTemplate);
                builder.CloseElement();
            }
            else
            {
                builder.OpenElement(12, "div");
                builder.AddAttribute(13, "class", "icon");
                builder.AddContent(14, this.IconHeader);
                builder.CloseElement();

                builder.OpenElement(15, "h2");
                builder.AddContent(16, this.Title);
                builder.CloseElement();

                builder.OpenElement(17, "h5");
                builder.AddContent(18, this.Subtitle);
                builder.CloseElement();
            }
            builder.CloseElement();

            builder.OpenElement(19, "div");
            builder.AddAttribute(20, "class", "dialog-actions");

            // The title-bar buttons set type "button", because a button inside a form otherwise
            // submits it.
            builder.OpenElement(21, "button");
            builder.AddAttribute(22, "type", "button");
            builder.AddAttribute(23, "class", "minimize-button");
            builder.AddAttribute(24, "title", "Restaurar");
            builder.AddAttribute(25, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Minimize));
            builder.AddContent(26, "−");
            builder.CloseElement();

            builder.OpenElement(27, "button");
            builder.AddAttribute(28, "type", "button");
            builder.AddAttribute(29, "class", "maximize-button");
            builder.AddAttribute(30, "title", "Maximizar");
            builder.AddAttribute(31, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Maximize));
            builder.AddContent(32, "☐");
            builder.CloseElement();

            builder.OpenElement(33, "button");
            builder.AddAttribute(34, "type", "button");
            builder.AddAttribute(35, "class", "close-button");
            builder.AddAttribute(36, "title", "Cerrar");
            builder.AddAttribute(37, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CancelInternalAsync));
            builder.AddContent(38, "✖");
            builder.CloseElement();

            builder.CloseElement();
            builder.CloseElement();

            // Descendants of the body can receive this instance as a cascading parameter of type
            // ModalDialog<TModel> and, for example, call Close.
            builder.OpenComponent<CascadingValue<ModalDialog<TModel>>>(39);
            builder.AddComponentParameter(40, "Value", this);
            builder.AddComponentParameter(41, "ChildContent", (RenderFragment)(dialogBuilder =>
            {
                // The named value lets a descendant report loading: invoking it with false shows
                // the spinner overlay, and true hides it.
                dialogBuilder.OpenComponent<CascadingValue<Action<bool>>>(0);
                dialogBuilder.AddComponentParameter(1, "Name", "OnLoadingModalDialog");
                dialogBuilder.AddComponentParameter(2, "Value", this.OnLoadingModalDialogHandler);
                dialogBuilder.AddComponentParameter(3, "ChildContent", (RenderFragment)(BuildBody));
                dialogBuilder.CloseComponent();
            }));
            builder.CloseComponent();

            builder.OpenElement(42, "div");
            builder.AddAttribute(43, "class", "dialog-buttons");

            builder.OpenComponent<ButtonForm>(44);
            builder.AddComponentParameter(45, "AcceptTextButton", this.AcceptTextButton);
            builder.AddComponentParameter(46, "AcceptButtonType", GetButtonType(this.AcctionType));
            builder.AddComponentParameter(47, "AcceptEvent", EventCallback.Factory.Create(this, this.OnAction));
            builder.AddComponentParameter(48, "CancelTextButton", this.CancelTextButton);
            // Cancel and the close button share CancelInternalAsync, so OnCancel is raised from
            // either one.
            builder.AddComponentParameter(49, "Cancel", EventCallback.Factory.Create(this, CancelInternalAsync));
            builder.CloseComponent();

            builder.CloseElement();

            builder.CloseElement();
            builder.CloseElement();
        }

        private void BuildBody(RenderTreeBuilder builder)
        {
            // The overlay is added on top of the body, not instead of it, so the body stays in the
            // tree while loading.
            if (!IsInitialized)
            {
                builder.AddMarkupContent(0, "<div class=\"dialog-loading-overlay\"><div class=\"dialog-loading-container\"><div class=\"d-flex justify-content-center\"><div class=\"spinner-border text-primary\" role=\"status\"><span class=\"visually-hidden\">Loading...</span></div></div></div></div>");
            }

            builder.OpenElement(1, "div");
            builder.AddAttribute(2, "class", "dialog-body");
            builder.AddContent(3, this.BodyTemplate);
            builder.CloseElement();
        }

        private void ResetCss()
        {
            this.CssHidden = "";
            this.IsMaximized = false;
        }

        private void Maximize()
        {
            this.IsMaximized = true;
            StateHasChanged();
        }

        private void Minimize()
        {
            this.IsMaximized = false;
            StateHasChanged();
        }

        /// <summary>
        /// Public and reachable through the cascaded instance, so it may run outside a UI event;
        /// the final InvokeAsync dispatches the re-render onto the renderer's context.
        /// </summary>
        public async Task Close()
        {
            // When triggered from a click on this component, the render after the first await
            // shows the hidden class for these 180 ms before the markup goes away.
            this.CssHidden = "dialog-hidden";

            await Task.Delay(180);

            // Assigning through the property raises ShowChanged, so a bound parent sees false.
            this.Show = false;
            // Clearing the class and the maximized flag here makes the next opening start visible
            // and at normal size.
            this.ResetCss();

            await InvokeAsync(StateHasChanged);
        }

        private async Task CancelInternalAsync()
        {
            // Close is awaited first, so OnCancel runs only after the dialog is hidden and
            // ShowChanged has been raised.
            await this.Close();

            if (OnCancel.HasDelegate)
                await OnCancel.InvokeAsync();
        }

        private static string GetSize(DialogSize size)
        {

            // Unknown sizes fall back to "regular", although the default Size is ExtraLarge.
            return size switch
            {
                DialogSize.Regular => "regular",
                DialogSize.Large => "large",
                DialogSize.ExtraLarge => "extra-large",
                DialogSize.Small => "small",
                _ => "regular",
            };
        }

        /// <summary>
        /// Submit and Action map to themselves; any other value becomes Submit.
        /// </summary>
        private static ButtonType GetButtonType(ButtonType t)
        {

            return t switch
            {
                ButtonType.Submit => ButtonType.Submit,
                ButtonType.Action => ButtonType.Action,
                _ => ButtonType.Submit,
            };
        }

        /// <summary>
        /// Typed as Action&lt;bool&gt;, the async lambda runs as async void, so a caller cannot
        /// await the re-render.
        /// </summary>
        private Action<bool> OnLoadingModalDialogHandler => async (v) =>
        {
            await HandleIsInitializedChanged(v);
        };        

        /// <summary>
        /// Re-rendering through InvokeAsync lets a child call the cascaded callback from a
        /// continuation outside the renderer's context.
        /// </summary>
        private async Task HandleIsInitializedChanged(bool value)
        {
            IsInitialized = value;
            await InvokeAsync(StateHasChanged);
        }


        private bool disposedValue = false;
        /// <summary>
        /// The body runs once: it drops the model reference and sets disposedValue, so repeated
        /// Dispose calls do nothing further.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                this.Model = default!;
                this.disposedValue = true;
            }
        }


        /// <summary>
        /// Starts true so no overlay shows until a descendant reports loading with false.
        /// </summary>
        private bool IsInitialized { get; set; } = true;
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        #endregion Methods
    }
}
