/*
 * Holds one page of grid data: the page's records plus Cant, TotalPages, Page and RecordsPerPage,
 * which the grid view reads to print its record range and page labels.
 */
using System.Diagnostics.CodeAnalysis;

namespace WelnoNix.Core.BlazorComponents.Components.Grid.Components.Paginations
{
    [ExcludeFromCodeCoverage]
    public class Pagination<TItemT>
    {

        public IQueryable<TItemT> Records { get; set; } = Enumerable.Empty<TItemT>().AsQueryable();
        public int RecordsPerPage { get; set; } = 10;



        public Pagination()
        {
            Page = 1;
            RecordsPerPage = 10;

        }

        public Pagination(IQueryable<TItemT> records, int cant, int totalPages, int page, int recordsPerPage)
        {
            Records = records;
            Cant = cant;
            TotalPages = totalPages;
            Page = page;
            RecordsPerPage = recordsPerPage;
        }

        public int Cant { get; set; }
        public int TotalPages { get; set; }
        public int Page { get; set; }
        /// <summary>
        /// False once Page reaches TotalPages; Page 3 of 3 gives false, and TotalPages 0 gives
        /// false for any positive Page.
        /// </summary>
        public bool CanNext => Page < TotalPages;

    }
}
