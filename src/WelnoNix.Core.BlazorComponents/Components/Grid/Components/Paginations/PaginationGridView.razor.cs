/*
 * Renders a grid's paging bar: a record-range label, a page label and four buttons for first,
 * previous, next and last page. Each button handler moves CurrentPage, recomputes the enable flags
 * in SetActions and raises SelectedPage with the new number, leaving loading of that page to the
 * SelectedPage handler. OnParametersSet then resets CurrentPage from Pagination.Page. The labels
 * read Pagination directly rather than CurrentPage, so they change only once a new Pagination
 * arrives.
 */
using WelnoNix.Core.BlazorComponents.Components.Grid.Configurations.Enums;
using WelnoNix.Core.BlazorComponents.Components.Icons.Components;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace WelnoNix.Core.BlazorComponents.Components.Grid.Components.Paginations
{
    public class PaginationGridView<Titem> : ComponentBase
    {



        #region Parametros, Propiedades, Campos Privados


        [Parameter] public int Radio { get; set; } = 3;

        /// <summary>
        /// Posicion de los Controles de Paginacion. Por defecto abajo
        /// </summary>
        [Parameter] public PaginationPosition PaginationPosition { get; set; } = PaginationPosition.Bottom;


        [Parameter] public Pagination<Titem> Pagination { get; set; }


        [Parameter] public EventCallback<int> SelectedPage { get; set; }



        /// <summary>
        /// Pagina donde esta ubicado el cursor
        /// </summary>
        public int CurrentPage { get; private set; }


        #endregion

        #region Campos Privados



        private List<PaginationModel> Pages = new List<PaginationModel>();

        #endregion

        #region Eventos


        protected override void OnParametersSet()
        {
            // Takes the page from the latest Pagination, replacing any page the buttons moved to
            // locally, then refreshes the button flags to match.
            CurrentPage = (Pagination?.Page) ?? 1;
            SetActions();

        }


        #endregion



        #region Metodos Privados

        private bool PreviousPageEnabled;
        private bool NextPageEnabled;


        /// <summary>
        /// Previous is off only on page 1, and Next only when CurrentPage equals TotalPages
        /// exactly; with TotalPages 5, page 5 turns Next off and page 4 leaves both on. The flags
        /// are computed before the clamp below.
        /// </summary>
        private void SetActions()
        {
            PreviousPageEnabled = CurrentPage == 1 ? false : true;
            NextPageEnabled = CurrentPage == Pagination.TotalPages ? false : true;

            if (CurrentPage <= 0)
            {
                CurrentPage = 1;
            }

        }
        #region Metodos Privados


        /// <summary>
        /// Each navigation handler keeps the same order: change CurrentPage, refresh the flags,
        /// then raise SelectedPage with the new number.
        /// </summary>
        private async Task FirstPage()
        {
            CurrentPage = 1;
            SetActions();
            await SelectedPage.InvokeAsync(CurrentPage);
        }


        private async Task PreviousPage()
        {
            CurrentPage -= 1;
            SetActions();
            await SelectedPage.InvokeAsync(CurrentPage);
        }

        private async Task NextPage()
        {
            CurrentPage += 1;
            SetActions();
            await SelectedPage.InvokeAsync(CurrentPage);
        }

        private async Task LastPage()
        {
            // Jumps straight to Pagination.TotalPages; with TotalPages 0, SetActions clamps the
            // page to 1 before SelectedPage is raised.
            CurrentPage = Pagination.TotalPages;
            SetActions();
            await SelectedPage.InvokeAsync(CurrentPage);
        }



        /// <summary>
        /// Handles a click on a numbered page entry: it ignores the page already shown and disabled
        /// entries, otherwise it sets CurrentPage and raises SelectedPage. It does not call
        /// SetActions.
        /// </summary>
        private async Task InternalSelectedPage(PaginationModel Page)
        {
            if (Page.Page == CurrentPage || !Page.Enabled)
            {
                return;
            }

            CurrentPage = Page.Page;
            await SelectedPage.InvokeAsync(Page.Page);
        }



        #endregion



        #endregion

        #region Renderizado

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // Record range for the label, counted from 1: Page 3 with 10 per page gives 21 to
            // min(30, Cant); with Cant 25 the label reads 21 - 25 de 25 Registros.
            var firstRecord = (Pagination.Page - 1) * Pagination.RecordsPerPage + 1;
            var lastRecord = Math.Min(Pagination.Page * Pagination.RecordsPerPage, Pagination.Cant);

            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "pagination");

            builder.OpenElement(2, "label");
            builder.AddAttribute(3, "class", "label col-form-label col-form-label-sm");
            builder.AddContent(4, firstRecord);
            builder.AddContent(5, " - ");
            builder.AddContent(6, lastRecord);
            builder.AddContent(7, " de ");
            builder.AddContent(8, Pagination.Cant);
            builder.AddContent(9, " Registros");
            builder.CloseElement();
            builder.AddMarkupContent(10, "\r\n\r\n    ");

            builder.OpenElement(11, "nav");

            builder.OpenElement(12, "label");
            builder.AddAttribute(13, "class", "label col-form-label col-form-label-sm");
            builder.AddContent(14, "Pagina ");
            builder.AddContent(15, Pagination.Page);
            builder.AddContent(16, " de ");
            builder.AddContent(17, Pagination.TotalPages);
            builder.CloseElement();
            builder.AddMarkupContent(18, "\r\n\r\n        ");

            builder.OpenElement(19, "ul");
            builder.AddAttribute(20, "class", "justify-content-end");
            // First and Last share the Previous and Next flags. Only the Next button takes its
            // click on the button itself; the others put it on the li, and First also gets
            // tabindex -1.
            AddPageItem(builder, 21, FirstPage, PreviousPageEnabled, typeof(FeatherChevronsLeft), false, "-1");
            builder.AddMarkupContent(22, "\r\n            ");
            AddPageItem(builder, 23, PreviousPage, PreviousPageEnabled, typeof(FeatherChevronLeft), false);
            builder.AddMarkupContent(24, "\r\n            ");
            AddPageItem(builder, 25, NextPage, NextPageEnabled, typeof(FeatherChevronRight), true);
            builder.AddMarkupContent(26, "\r\n            ");
            AddPageItem(builder, 27, LastPage, NextPageEnabled, typeof(FeatherChevronsRight), false);
            builder.CloseElement();

            builder.CloseElement();

            builder.CloseElement();
        }

        /// <summary>
        /// Emits one li holding a button and an icon. OpenRegion at the caller's sequence gives the
        /// helper its own numbering, so the fixed 0 to 12 here don't clash across the four calls or
        /// with the caller's numbers.
        /// </summary>
        private void AddPageItem(RenderTreeBuilder builder, int sequence, Func<Task> action, bool enabled, Type iconType, bool clickOnButton, string tabIndex = null)
        {
            // Using this as receiver makes the component re-render after the handler's task
            // completes.
            var onClick = EventCallback.Factory.Create<MouseEventArgs>(this, action);

            builder.OpenRegion(sequence);
            builder.OpenElement(0, "li");
            builder.AddAttribute(1, "class", "page-item");
            if (!clickOnButton)
            {
                builder.AddAttribute(2, "onclick", onClick);
            }

            builder.OpenElement(3, "button");
            builder.AddAttribute(4, "class", "page-link");
            builder.AddAttribute(5, "tabindex", tabIndex);
            if (clickOnButton)
            {
                builder.AddAttribute(6, "onclick", onClick);
            }
            builder.AddAttribute(7, "style", enabled ? "" : "cursor: not-allowed;");
            builder.AddAttribute(8, "disabled", !enabled);

            builder.OpenComponent(9, iconType);
            builder.AddComponentParameter(10, "Size", 12);
            builder.AddComponentParameter(11, "Color", "CurrentColor");
            builder.AddComponentParameter(12, "StrokeWidth", 4f);
            builder.CloseComponent();

            builder.CloseElement();
            builder.CloseElement();
            builder.CloseRegion();
        }

        #endregion
    }
}
