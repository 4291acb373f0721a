using System.Linq.Expressions;

namespace WelnoNix.Core.Entities.Interfaces.Repository.Configurators;
/// <summary>
/// Fluent builder where every setter returns this. Tracking starts enabled, and a second Includes
/// call replaces the first.
/// </summary>
public class QueryConfigurator<T> where T : class
{
    public bool TrackingEnabled { get; private set; } = true;
    public Func<IQueryable<T>, IQueryable<T>>? IncludeExpression { get; private set; }
    /// <summary>
    /// Sort keys keep call order, and each OrderBy call appends rather than replaces.
    /// </summary>
    public List<(Expression<Func<T, object>> KeySelector, bool Descending)> SortExpressions { get; } = [];
    public bool IgnoreQueryFiltersFlag { get; private set; } = false;

    public QueryConfigurator<T> EnableTracking(bool enable = true)
    {
        TrackingEnabled = enable;
        return this;
    }

    public QueryConfigurator<T> Includes(Func<IQueryable<T>, IQueryable<T>> includeExpression)
    {
        IncludeExpression = includeExpression;
        return this;
    }

    public QueryConfigurator<T> IgnoreQueryFilters(bool ignore = true)
    {
        IgnoreQueryFiltersFlag = ignore;
        return this;
    }

    public QueryConfigurator<T> OrderBy(Expression<Func<T, object>> keySelector)
    {
        SortExpressions.Add((keySelector, false));
        return this;
    }

    public QueryConfigurator<T> OrderByDescending(Expression<Func<T, object>> keySelector)
    {
        SortExpressions.Add((keySelector, true));
        return this;
    }


    public QueryConfigurator<T> OrderBy(string property, bool descending = false)
    {
        // Builds x => (object)x.property. Convert boxes value types to fit Func<T, object>, and
        // PropertyOrField throws when T has no such member.
        var parameter = Expression.Parameter(typeof(T), "x");
        var expression = Expression.Lambda<Func<T, object>>(
            Expression.Convert(Expression.PropertyOrField(parameter, property), typeof(object)),
            parameter
        );
        SortExpressions.Add((expression, descending));
        return this;
    }
}
