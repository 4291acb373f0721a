/*
 * Holds paging, filtering, sorting and search inputs taken from a request query. Setting Filter or
 * Sort parses the JSON text at once into FilterFromQuery or SortFromQuery, so callers read the
 * parsed lists rather than the raw strings. Blank text clears the parsed list, and malformed text
 * throws FormatException from the setter itself. RecordsPerPage does not keep out-of-range values
 * and falls back to 5.
 */
using System.Text.Json;

namespace WelnoNix.Core.Entities.Paginations
{
    public sealed class PaginationFromQuery
    {
        private readonly int MaximumRecordsPerPage = 3000;
        private string? _Filter;
        private string? _Sort;
        private int? _RecordsPerPage = 5;

        public bool? CanNext { get; set; } = true;
        public int? Page { get; set; } = 1;
        public int? RecordsPerPage
        {
            get
            {
                return _RecordsPerPage;
            }
            set
            {
                // Null or any value outside 5 to 3000 resets to 5 instead of being clamped. For
                // example, 2 becomes 5 and 4000 also becomes 5, not 3000.
                if (value.HasValue && value.Value >= 5 && value.Value <= MaximumRecordsPerPage)
                {
                    _RecordsPerPage = value;
                }
                else
                {
                    _RecordsPerPage = 5;
                }
            }
        }

        public string? Filter
        {
            get => _Filter;
            set
            {
                // The raw text is stored before parsing. If parsing fails, Filter returns the new
                // string while FilterFromQuery keeps its previous list.
                _Filter = value;
                if (!string.IsNullOrWhiteSpace(_Filter))
                {
                    try
                    {
                        // A JSON literal null deserializes to null. The ?? throw turns that into
                        // an exception, which the catch below wraps in a FormatException together
                        // with any JsonException raised for invalid text.
                        FilterFromQuery = JsonSerializer.Deserialize<IEnumerable<FilterFromQuery>>(_Filter)
                                          ?? throw new InvalidOperationException("Filter is not a valid JSON array. [{ \"Property\": \"summary\", \"Operator\": \"contains|=|==|!=|>|>=|<|<=|\", \"Value\": \"a\" }]");
                    }
                    catch (Exception ex)
                    {
                        throw new FormatException("Invalid Filter format: [{ \"Property\": \"summary\", \"Operator\": \"\"contains|=|==|!=|>|>=|<|<=|\", \"Value\": \"a\" }]", ex);
                    }
                }
                else
                {
                    FilterFromQuery = null;
                }
            }
        }

        /// <summary>
        /// This is a public field, so assigning it directly skips parsing and can leave it out of
        /// step with Filter.
        /// </summary>
        public IEnumerable<FilterFromQuery>? FilterFromQuery;

        public string? Sort
        {
            get => _Sort;
            set
            {
                // Like Filter, the raw text is stored first. On a parse error SortFromQuery keeps
                // its previous value and a FormatException wraps the cause.
                _Sort = value;
                if (!string.IsNullOrWhiteSpace(_Sort))
                {
                    try
                    {
                        SortFromQuery = JsonSerializer.Deserialize<IEnumerable<SortFromQuery>>(_Sort)
                                        ?? throw new InvalidOperationException("Sort is not a valid JSON array. [{ \"Property\": \"date\", \"Descending\": true }]");
                    }
                    catch (Exception ex)
                    {
                        throw new FormatException("Invalid Sort format: [{ \"Property\": \"date\", \"Descending\": true }]", ex);
                    }
                }
                else
                {
                    SortFromQuery = null;
                }
            }
        }


        public IEnumerable<SortFromQuery>? SortFromQuery;

        public string? SearchTerm { get; set; }
    }
}
