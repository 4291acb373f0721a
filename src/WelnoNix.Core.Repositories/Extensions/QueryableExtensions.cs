/*
 * Pages an IQueryable and can wrap the page with its metadata. Every public method funnels into
 * ApplyPagination, which normalises page size and number, counts the rows, clamps the page, picks
 * an ordering and materialises one page with ToList. The ordering comes from the request's sort
 * list, else from an ordering already in the query, else from a "Created" or "Id" property
 * resolved through BuildOrderExpression. The Async variants do the same synchronous work and wrap
 * the finished result in a completed task.
 */
using WelnoNix.Core.Entities.Paginations;

namespace WelnoNix.Core.Repositories.Extensions;

using System.Linq.Expressions;

public static class QueryableExtensions
{
    private const int DEFAULT_RECORDS_PER_PAGE = 10;
    private const int DEFAULT_PAGE = 1;

    public static IQueryable<T> Paginate<T>(this IQueryable<T> queryable, PaginationFromQuery pagination)
    {
        // Only the page rows are kept; they are already in a list, so later operators on the
        // returned IQueryable run in memory.
        var (_, _, _, _, list) = ApplyPagination(queryable, pagination);
        return list.AsQueryable();
    }

    public static PaginatedList<T> PaginatedList<T>(this IQueryable<T> queryable, PaginationFromQuery pagination)
    {
        var (count, totalPages, recordsPerPage, page, list) = ApplyPagination(queryable, pagination);

        return new PaginatedList<T>()
        {
            Cant = count,
            Page = page,
            Records = list.AsQueryable(),
            RecordsPerPage = recordsPerPage,
            TotalPages = totalPages
        };
    }

    public static async Task<IQueryable<T>> PaginateAsync<T>(this IQueryable<T> queryable, PaginationFromQuery pagination)
    {
        var (_, _, _, _, list) = ApplyPagination(queryable, pagination);
        return await Task.FromResult(list.AsQueryable()).ConfigureAwait(false);
    }

    public static async Task<PaginatedList<T>> PaginatedListAsync<T>(this IQueryable<T> queryable, PaginationFromQuery pagination, CancellationToken cancellationToken = default)
    {
        var (count, totalPages, recordsPerPage, page, list) = ApplyPagination(queryable, pagination, cancellationToken);

        return await Task.FromResult(new PaginatedList<T>()
        {
            Cant = count,
            Page = page,
            Records = list.AsQueryable(),
            RecordsPerPage = recordsPerPage,
            TotalPages = totalPages
        }).ConfigureAwait(false);
    }

    private static (int count, int totalPages, int recordsPerPage, int page, List<T> list) ApplyPagination<T>(
        IQueryable<T> queryable,
        PaginationFromQuery pagination,
        CancellationToken cancellationToken = default)
    {
        // A null or non-positive value fails the comparison, because a lifted comparison with null
        // is false, so the default of 10 records or page 1 is used.
        var recordsPerPage = pagination.RecordsPerPage > 0 ? pagination.RecordsPerPage!.Value : DEFAULT_RECORDS_PER_PAGE;
        var page = pagination.Page > 0 ? pagination.Page!.Value : DEFAULT_PAGE;

        cancellationToken.ThrowIfCancellationRequested();
        // The count runs as its own query before sorting or paging. The cancellation token is
        // checked only before this and before the page fetch.
        int count = queryable.Count();

        if (count == 0)
        {
            return (count, 0, recordsPerPage, Page: 1, new List<T>());
        }

        // With 25 rows at 10 per page, ceiling(2.5) gives 3 pages; a requested page 7 is clamped
        // to 3, which skips 20 rows and returns the last 5.
        int totalPages = (int)Math.Ceiling((double)count / recordsPerPage);

        page = Math.Min(page, totalPages);
        page = Math.Max(page, 1);

        bool hasSort = pagination.SortFromQuery != null && pagination.SortFromQuery.Any();

        IOrderedQueryable<T>? ordered = null;

        if (hasSort)
        {
            bool isFirstSort = true;

            if (pagination.SortFromQuery != null)
            {
                foreach (var sort in pagination.SortFromQuery)
                {
                    // Blank or unresolvable property names are skipped, so a sort list with no
                    // usable entry falls through to the default Created/Id ordering below.
                    if (string.IsNullOrWhiteSpace(sort.Property))
                        continue;

                    var selector = BuildOrderExpression<T>(sort.Property);
                    if (selector == null)
                        continue;

                    if (isFirstSort)
                    {
                        ordered = sort.Descending ? queryable.OrderByDescending(selector) : queryable.OrderBy(selector);
                        isFirstSort = false;
                    }
                    else if (ordered != null)
                    {
                        ordered = sort.Descending ? ordered.ThenByDescending(selector) : ordered.ThenBy(selector);
                    }
                }
            }

            if (ordered == null)
            {
                var defaultSort = BuildOrderExpression<T>("Created") ?? BuildOrderExpression<T>("Id");
                if (defaultSort != null)
                    ordered = queryable.OrderBy(defaultSort);
            }
        }
        else
        {
            // The type test alone is not enough, since a queryable can implement IOrderedQueryable
            // without any sort call in its expression; HasOrdering checks the expression tree.
            if (queryable is IOrderedQueryable<T> existingOrdered && HasOrdering(queryable.Expression))
            {
                ordered = existingOrdered;
            }
            else
            {
                var defaultSort = BuildOrderExpression<T>("Created") ?? BuildOrderExpression<T>("Id");
                if (defaultSort != null)
                    ordered = queryable.OrderBy(defaultSort);
            }
        }

        cancellationToken.ThrowIfCancellationRequested();
        // When no ordering was found, because there is no sort and T has neither Created nor Id,
        // rows are paged in whatever order the source returns.
        var list = (ordered ?? queryable)
            .Skip((page - 1) * recordsPerPage)
            .Take(recordsPerPage)
            .ToList();

        return (count, totalPages, recordsPerPage, page, list);
    }

    /// <summary>
    /// Resolves a dotted path case-insensitively against public instance properties, so
    /// "customer.name" becomes x =&gt; (object)x.Customer.Name; it returns null if any segment is
    /// missing.
    /// </summary>
    private static Expression<Func<T, object>>? BuildOrderExpression<T>(string propertyName)
    {
        var property = propertyName?.Trim();
        if (string.IsNullOrWhiteSpace(property))
            return null;

        var parameter = Expression.Parameter(typeof(T), "x");
        Expression propertyAccess = parameter;

        foreach (var name in property.Split('.'))
        {
            var propInfo = propertyAccess.Type.GetProperty(name, System.Reflection.BindingFlags.IgnoreCase |
                                                                 System.Reflection.BindingFlags.Public |
                                                                 System.Reflection.BindingFlags.Instance);

            if (propInfo == null)
                return null;

            propertyAccess = Expression.Property(propertyAccess, propInfo);
        }

        // Boxing to object lets one selector type serve properties of any type, value types
        // included.
        var convert = Expression.Convert(propertyAccess, typeof(object));

        return Expression.Lambda<Func<T, object>>(convert, parameter);
    }

    /// <summary>
    /// Follows each call's first argument down the chain, so query.OrderBy(a).Where(b) still counts
    /// as ordered because the Where call's source is the OrderBy call.
    /// </summary>
    private static bool HasOrdering(Expression expression)
        => expression is MethodCallExpression call
           && (call.Method.Name is "OrderBy" or "OrderByDescending" or "ThenBy" or "ThenByDescending"
               || call.Arguments.Count > 0 && HasOrdering(call.Arguments[0]));
}
