/*
 * Turns a QueryConfigurator into IQueryable operators in a fixed order. Tracking is switched off
 * unless requested, then the configured include function is applied. Sort keys are chained in list
 * order, and global query filters are dropped when flagged.
 */
namespace WelnoNix.Core.Repositories.Extensions;

using Microsoft.EntityFrameworkCore;
using WelnoNix.Core.Entities.Interfaces.Repository.Configurators;

public static class QueryConfiguratorExtensions
{
    public static IQueryable<T> ApplyConfiguration<T>(this IQueryable<T> query, QueryConfigurator<T> config) where T : class
    {
        if (!config.TrackingEnabled)
        {
            query = query.AsNoTracking();
        }

        if (config.IncludeExpression is not null)
        {
            query = config.IncludeExpression(query);
        }

        var firstSort = true;

        foreach (var (expression, descending) in config.SortExpressions)
        {
            if (firstSort)
            {
                query = descending ? query.OrderByDescending(expression) : query.OrderBy(expression);
                firstSort = false;
            }
            else
            {
                // The cast holds because the first iteration already produced an IOrderedQueryable
                // through OrderBy or OrderByDescending.
                query = descending ? ((IOrderedQueryable<T>)query).ThenByDescending(expression) : ((IOrderedQueryable<T>)query).ThenBy(expression);
            }
        }

        if (config.IgnoreQueryFiltersFlag)
        {
            query = query.IgnoreQueryFilters();
        }

        return query;
    }
}
