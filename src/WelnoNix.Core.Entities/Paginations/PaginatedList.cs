using System.Diagnostics.CodeAnalysis;

namespace WelnoNix.Core.Entities.Paginations
{
    /// <summary>
    /// Clase que representa una lista paginada genérica de elementos.
    /// </summary>
    /// <typeparam name="TIn">Tipo de los elementos en la lista.</typeparam>
    [ExcludeFromCodeCoverage]
    public class PaginatedList<TIn>
    {
        /// <summary>
        /// Cantidad total de elementos en la lista paginada.
        /// </summary>
        public int Cant { get; set; }

        /// <summary>
        /// Total de páginas disponibles según la cantidad de registros por página.
        /// </summary>
        public int TotalPages { get; set; }

        /// <summary>
        /// Número de página actual.
        /// </summary>
        public int Page { get; set; }

        /// <summary>
        /// Número de registros por página.
        /// </summary>
        public int RecordsPerPage { get; set; }

        /// <summary>
        /// Indica si hay más páginas disponibles para avanzar.
        /// </summary>
        public bool CanNext => Page < TotalPages;

        /// <summary>
        /// Colección de elementos de la página actual.
        /// Inicializada vacía por defecto.
        /// </summary>
        public IQueryable<TIn> Records { get; set; } = Enumerable.Empty<TIn>().AsQueryable();

        /// <summary>
        /// Constructor por defecto.
        /// Inicializa una lista vacía y un estado de paginación predeterminado.
        /// </summary>
        public PaginatedList() { }

        /// <summary>
        /// Constructor que recibe los datos ya paginados.
        /// </summary>
        /// <param name="queryResult">Elementos que corresponden a la página actual.</param>
        /// <param name="cant">Número total de elementos en todas las páginas.</param>
        /// <param name="totalPages">Número total de páginas disponibles.</param>
        /// <param name="page">Número de la página actual.</param>
        /// <param name="recordsPerPage">Número de registros por página.</param>
        public PaginatedList(IQueryable<TIn> queryResult, int cant, int totalPages, int page, int recordsPerPage)
        {
            // Values are stored as given. Nothing checks that totalPages agrees with cant and
            // recordsPerPage, so CanNext is only as right as the caller's numbers; 23 records at 5
            // per page should give 5 pages.
            Records = queryResult;
            Cant = cant;
            TotalPages = totalPages;
            // On page 5 of 5, CanNext is false. With zero pages and page 1 it is also false.
            Page = page;
            RecordsPerPage = recordsPerPage;
        }
    }
}
