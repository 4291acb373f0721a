/*
 * A generic Blazor grid that keeps one PaginationFromQuery request and changes it as the user
 * sorts, filters, searches or picks a page size, then passes it to OnReload so the parent can load
 * a new page. Column filters live in ActiveFilters and are merged into each request. The global
 * search joins the visible string properties registered through RegisterVisibleProperty into a
 * single "contains" filter. Create, update, delete, export and reload forward to parent callbacks
 * and show an error toast when none is bound. Row expansion and context-menu state stay local to
 * the component.
 */
using WelnoNix.Core.BlazorComponents.Components.Grid.Components.Paginations;
using WelnoNix.Core.BlazorComponents.Components.Grid.Configurations.Enums;
using WelnoNix.Core.BlazorComponents.Components.Toast.Interface;
using WelnoNix.Core.Entities.Paginations;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using System.ComponentModel.DataAnnotations;

namespace WelnoNix.Core.BlazorComponents.Components.Grid.Components.GridView
{
    [CascadingTypeParameter(nameof(TItem))]
    public partial class GrigView<TItem> : ComponentBase
    {

        #region Inject
        [Inject]
        protected IToastService ToastService { get; set; }
        #endregion

        #region Parameters

        [Parameter, EditorRequired]
        public Pagination<TItem> Items { get; set; }

        [Parameter, EditorRequired]
        public RenderFragment<TItem> Columns { get; set; }

        [Parameter]
        public RenderFragment<TItem>? ColumnsActions { get; set; }

        public TItem Item { get; set; }

        [Parameter]
        public EventCallback<int> SelectedPage { get; set; }

        [Parameter]
        public bool UsePagination { get; set; } = false;

        [Parameter]
        public bool UseToolBox { get; set; } = false;

        [Parameter]
        public bool UseContextMenuDelete { get; set; } = false;

        [Parameter]
        public EventCallback<int> RecordsPerPageChange { get; set; }

        [Parameter]
        public EventCallback<PaginationFromQuery> OnReload { get; set; }

        [Parameter]
        public EventCallback<string> OnGlobalSearch { get; set; }

        [Parameter]
        public int RecordsPerPage { get; set; }

        [Parameter]
        public EventCallback OnCreate { get; set; }

        [Parameter]
        public EventCallback<TItem> OnUpdate { get; set; }

        [Parameter]
        public EventCallback OnExportToExcel { get; set; }

        [Parameter]
        public EventCallback<TItem> OnDelete { get; set; }

        [Parameter]
        public RenderFragment<TItem>? ExpandedColumns { get; set; }


        #region Texts

        [Parameter]
        public Alignment Alignment { get; set; } = Alignment.Center;

        [Parameter]
        public TableSize Size { get; set; } = TableSize.Compact;

        [Parameter]
        public bool UseGlobalFilter { get; set; } = true;

        [Parameter]
        public string CreateActionText { get; set; } = "Nuevo";

        [Parameter]
        public string DeleteActionText { get; set; } = "Eliminar";

        [Parameter]
        public string UpdateActionText { get; set; } = "Editar";

        [Parameter]
        public string ExportText { get; set; } = "Exportar a Excel";

        [Parameter]
        public string ActionsText { get; set; } = "Opciones";

        #endregion

        #endregion

        [Parameter]
        public PaginationFromQuery PaginationFromQuery { get; set; } = new();

        [Parameter]
        public string CustomCss { get; set; } = string.Empty;

        /// <summary>
        /// Membership uses TItem's default equality, so for reference types a reloaded page made of
        /// new instances comes back collapsed unless TItem overrides Equals and GetHashCode.
        /// </summary>
        private HashSet<TItem> ExpandedRows { get; set; } = new();

        /// <summary>
        /// Filled by RegisterVisibleProperty in first-registration order. OnGlobalFilterChanged
        /// reads it to pick the columns the global search covers.
        /// </summary>
        public List<string> VisiblePropertyNames { get; private set; } = new();
        /// <summary>
        /// Holds at most one filter per Property, because every handler that adds a filter first
        /// removes any existing entry for that property.
        /// </summary>
        private List<FilterFromQuery> ActiveFilters { get; set; } = new();

        private void RegisterVisibleProperty(string name)
        {
            // The Contains check lets a column register itself more than once without adding
            // duplicate names.
            if (!VisiblePropertyNames.Contains(name))
                VisiblePropertyNames.Add(name);
        }

        /// <summary>
        /// Any Size value not listed falls back to the compact table class.
        /// </summary>
        private string TableCssClass => Size switch
        {
            TableSize.Normal => "table",
            TableSize.Compact => "table table-compact",
            TableSize.ExtraCompact => "table table-extra-compact",
            _ => "table table-compact"
        };

        private bool IsRowExpanded(TItem item)
        {
            return ExpandedRows.Contains(item);
        }

        /// <summary>
        /// Works like OnColumnFilterChanged, but first copies the last global search term back into
        /// SearchTerm so a column filter change keeps the earlier search text. Only the column
        /// filters are sent, not the joined global filter.
        /// </summary>
        private async Task HandleColumnFilter(FilterFromQuery filter)
        {
            if (Incoming is not null)
                PaginationFromQuery.SearchTerm = Incoming.Value;
            // Replaces the earlier filter on the same column. A blank value then removes it:
            // setting Name to "ana" and then to "" leaves no Name filter.
            ActiveFilters.RemoveAll(f => f.Property == filter.Property);

            if (!string.IsNullOrWhiteSpace(filter.Value))
                ActiveFilters.Add(filter);
            // Keeps the request's page size in line with the current RecordsPerPage parameter.
            PaginationFromQuery.RecordsPerPage = RecordsPerPage;
            PaginationFromQuery.FilterFromQuery = ActiveFilters;
            await OnReload.InvokeAsync(PaginationFromQuery);
        }

        private void ToggleRow(TItem item)
        {
            if (ExpandedRows.Contains(item))
                ExpandedRows.Remove(item);
            else
                ExpandedRows.Add(item);
        }

        /// <summary>
        /// UpdateItem, DeleteItem, ExportToExcel, Create and Reload share one pattern: call the
        /// parent's callback when it is bound, otherwise show an error toast.
        /// </summary>
        private async Task UpdateItem(TItem item)
        {
            if (OnUpdate.HasDelegate)
            {
                await OnUpdate.InvokeAsync(item);
            }
            else
            {
                ToastService?.ShowError("Editar", "No se ha definido la acción de editar.");
            }
        }

        private async Task DeleteItem(TItem item)
        {
            if (OnDelete.HasDelegate)
            {
                await OnDelete.InvokeAsync(item);
            }
            else
            {
                ToastService?.ShowError("Eliminar", "No se ha definido la acción de eliminar.");
            }
        }

        /// <summary>
        /// Updates both the local value and the request, then notifies the parent. It does not call
        /// OnReload, so fetching the resized page is up to the parent.
        /// </summary>
        private async Task OnSelectionChange(int recordsPerPage)
        {
            RecordsPerPage = recordsPerPage;
            PaginationFromQuery.RecordsPerPage = recordsPerPage;
            await RecordsPerPageChange.InvokeAsync(recordsPerPage);
        }

        /// <summary>
        /// Replaces any earlier sort with a single entry, so only one column is sorted at a time.
        /// Descending is true only for SortDirection.Desc.
        /// </summary>
        private async Task SortChangedAsync(string sortField, SortDirection sortDirection)
        {
            PaginationFromQuery.RecordsPerPage = RecordsPerPage;
            PaginationFromQuery.SortFromQuery =
            [
                new SortFromQuery
                {
                    Property = sortField,
                    Descending = sortDirection == SortDirection.Desc
                }
            ];
            await OnReload.InvokeAsync(PaginationFromQuery);
        }

        private async Task ExportToExcel()
        {
            if (OnExportToExcel.HasDelegate)
            {
                await OnExportToExcel.InvokeAsync();
            }
            else
            {
                ToastService?.ShowError("Exportar a Excel", "No se ha definido la acción de exportación a Excel.");
            }
        }

        private async Task Create()
        {
            if (OnCreate.HasDelegate)
            {
                await OnCreate.InvokeAsync();
            }
            else
            {
                ToastService?.ShowError("Crear", "No se ha definido la acción de crear.");
            }
        }

        /// <summary>
        /// Sends the current request unchanged, with its filters, sort, search term and page.
        /// </summary>
        private async Task Reload()
        {
            if (OnReload.HasDelegate)
            {
                await OnReload.InvokeAsync(PaginationFromQuery);
            }
            else
            {
                ToastService?.ShowError("Recargar", "No se ha definido la acción de recargar.");
            }
        }


        #region  ContextMenu
        /// <summary>
        /// The menu's visibility, screen position and target row. ShowContextMenu sets them and
        /// HideContextMenu resets them.
        /// </summary>
        private bool contextMenuVisible = false;
        private int contextMenuX = 0;
        private int contextMenuY = 0;
        private TItem? selectedItem = default;
        [Parameter]
        public bool UseContextMenu { get; set; } = false;

        /// <summary>
        /// Does nothing when UseContextMenu is false. The client coordinates are doubles, and the
        /// int cast truncates them, so 120.7 becomes 120.
        /// </summary>
        private void ShowContextMenu(MouseEventArgs args, TItem item)
        {
            if (!UseContextMenu)
                return;

            selectedItem = item;
            contextMenuX = (int)args.ClientX;
            contextMenuY = (int)args.ClientY;
            contextMenuVisible = true;
            StateHasChanged();
        }


        private void HideContextMenu()
        {
            contextMenuVisible = false;
            selectedItem = default;
            StateHasChanged();
        }

        /// <summary>
        /// The menu is hidden before the update callback runs, so it closes even when that callback
        /// takes time or opens another view.
        /// </summary>
        private async Task HandleContextMenuUpdate(TItem item)
        {
            HideContextMenu();
            await UpdateItem(item);

        }

        private async Task HandleContextMenuDelete(TItem item)
        {
            HideContextMenu();
            await DeleteItem(item);
        }
        #endregion


        #region FilterColumns 
        public Func<FilterFromQuery, Task>? GlobalFilterChangedAsync { get; set; }
        /// <summary>
        /// Creates a request if the parameter was set to null, then applies the same
        /// replace-or-remove rule to ActiveFilters before reloading.
        /// </summary>
        private async Task OnColumnFilterChanged(FilterFromQuery filter)
        {
            PaginationFromQuery ??= new PaginationFromQuery();

            ActiveFilters.RemoveAll(f => f.Property == filter.Property);

            if (!string.IsNullOrWhiteSpace(filter.Value))
                ActiveFilters.Add(filter);

            PaginationFromQuery.RecordsPerPage = RecordsPerPage;
            PaginationFromQuery.FilterFromQuery = ActiveFilters;

            await OnReload.InvokeAsync(PaginationFromQuery);
        }


        /// <summary>
        /// Stores the term and the filter for later reuse, and resets to page 1 so a new search
        /// does not land on a page past the end of the smaller result.
        /// </summary>
        private async Task OnGlobalFilterChanged(FilterFromQuery incoming)
        {
            PaginationFromQuery.SearchTerm = incoming.Value;
            Incoming = incoming;
            PaginationFromQuery.Page = 1;

            // When the parent handles global search itself, it gets the trimmed text and no
            // OnReload is raised here.
            if (OnGlobalSearch.HasDelegate)
            {
                await OnGlobalSearch.InvokeAsync(incoming.Value?.Trim() ?? string.Empty);
                return;
            }

            // A blank term or one shorter than two characters after trimming, such as "a", sends
            // only the column filters. SearchTerm still keeps the raw text.
            if (string.IsNullOrWhiteSpace(incoming.Value) || incoming.Value.Trim().Length < 2)
            {
                PaginationFromQuery.FilterFromQuery = ActiveFilters.Count != 0 ? ActiveFilters : Array.Empty<FilterFromQuery>(); await OnReload.InvokeAsync(PaginationFromQuery);
                return;
            }
            var filters = new List<FilterFromQuery>();
            var textProperties = new List<string>();

            // Keeps only names that resolve to a public property declared exactly as string.
            // Unknown names give null and are skipped. With visible Name, Age and Email,
            // textProperties becomes Name and Email.
            foreach (var prop in VisiblePropertyNames)
            {
                var propInfo = typeof(TItem).GetProperty(prop);

                if (propInfo?.PropertyType != typeof(string))
                    continue;
                textProperties.Add(prop);
            }

            // Un solo filtro "A||B||C": el término puede estar en cualquiera de las columnas de texto visibles.
            if (textProperties.Count > 0)
                filters.Add(new FilterFromQuery
                {
                    Property = string.Join("||", textProperties),
                    Operator = "contains",
                    Value = incoming.Value!.Trim()
                });

            // Column filters are appended after the global one, so the request carries both the
            // search and the per-column conditions.
            if (ActiveFilters.Count > 0)
                filters.AddRange(ActiveFilters);


            PaginationFromQuery.FilterFromQuery = Array.Empty<FilterFromQuery>();
            PaginationFromQuery.FilterFromQuery = filters;
            await OnReload.InvokeAsync(PaginationFromQuery);
        }

        /// <summary>
        /// Wraps raw search text in a filter whose Property is "Global". When no OnGlobalSearch is
        /// bound, OnGlobalFilterChanged replaces that name with the joined text columns.
        /// </summary>
        private async Task EmitGlobalFilter(string value)
        {
            var filter = new FilterFromQuery
            {
                Property = "Global",
                Operator = "contains",
                Value = value?.Trim() ?? string.Empty
            };

            await OnGlobalFilterChanged(filter);
        }

        /// <summary>
        /// Removes one column's filter and goes back to page 1, since the result set may grow.
        /// </summary>
        private async Task RemoveFilter(string property)
        {
            ActiveFilters.RemoveAll(f => f.Property == property);

            PaginationFromQuery.FilterFromQuery = ActiveFilters;
            PaginationFromQuery.Page = 1;

            await OnReload.InvokeAsync(PaginationFromQuery);
        }

        /// <summary>
        /// Clears only the column filters. SearchTerm and Incoming keep the last global search.
        /// </summary>
        private async Task ClearAllFilters()
        {
            ActiveFilters.Clear();

            PaginationFromQuery.FilterFromQuery = Array.Empty<FilterFromQuery>();
            PaginationFromQuery.Page = 1;

            await OnReload.InvokeAsync(PaginationFromQuery);
        }

        private Dictionary<string, string> PropertyLabels { get; set; } = new();

        /// <summary>
        /// Both branches assign, so registering a property again overwrites its label with the
        /// newest one.
        /// </summary>
        private void RegisterColumnLabel(string property, string label)
        {
            if (!PropertyLabels.ContainsKey(property))
                PropertyLabels[property] = label;
            else
                PropertyLabels[property] = label;

        }

        /// <summary>
        /// The label count plus one, or 1 when the dictionary is null. Three labeled columns give
        /// 4.
        /// </summary>
        int GetCantLabel => (PropertyLabels?.Count ?? 0) + 1;

        /// <summary>
        /// The last filter passed to OnGlobalFilterChanged. HandleColumnFilter reads it to restore
        /// SearchTerm.
        /// </summary>
        public FilterFromQuery? Incoming { get; set; }

        #endregion



        #region Order
        /// <summary>
        /// Starts ascending. Nothing shown here changes it. SortChangedAsync takes its direction as
        /// an argument.
        /// </summary>
        public SortDirection SortDirection { get; set; } = SortDirection.Asc;
        #endregion


    }
}
