/*
 * Builds and combines boolean lambda expressions while keeping them as expression trees that query
 * providers can translate. And, Or and Not wrap existing lambdas; Compose rewrites the second
 * lambda's parameters into the first's through ParameterRebinder, so the merged body refers to one
 * parameter list instead of invoking one lambda inside another. True and False serve as seeds for
 * chaining.
 */
using System.Diagnostics.CodeAnalysis;
using System.Linq.Expressions;

namespace WelnoNix.Core.Entities.Extensions;

[ExcludeFromCodeCoverage]
public static class PredicateBuilder
{
    public static Expression<Func<T, bool>> True<T>() { return param => true; }

    public static Expression<Func<T, bool>> False<T>() { return param => false; }

    public static Expression<Func<T, bool>> Create<T>(
        Expression<Func<T, bool>> predicate)
    {
        return predicate;
    }

    public static Expression<Func<T, bool>> And<T>(
        this Expression<Func<T, bool>> first,
        Expression<Func<T, bool>> second)
    {
        // AndAlso short-circuits, so the second condition runs only when the first is true.
        return first.Compose(second, Expression.AndAlso);
    }

    public static Expression<Func<T, bool>> Or<T>(
        this Expression<Func<T, bool>> first,
        Expression<Func<T, bool>> second)
    {
        return first.Compose(second, Expression.OrElse);
    }

    public static Expression<Func<T, bool>> Not<T>(
        this Expression<Func<T, bool>> expression)
    {
        // Negates the body and reuses its own parameters, so no rebinding is needed.
        return Expression.Lambda<Func<T, bool>>(
            Expression.Not(expression.Body), expression.Parameters);
    }

    static Expression<T> Compose<T>(this Expression<T> first,
        Expression<T> second, Func<Expression, Expression, Expression> merge)
    {
        // Parameters are paired by position: for x => x.A > 1 and y => y.B < 5 the map is y to x,
        // giving x => x.A > 1 && x.B < 5.
        var map = first.Parameters.Select((f, i) =>
            new { f, s = second.Parameters[i] })
            .ToDictionary(p => p.s, p => p.f);

        var secondBody = ParameterRebinder.ReplaceParameters(map, second.Body);

        return Expression.Lambda<T>(merge(first.Body, secondBody), first.Parameters);
    }

    class ParameterRebinder : ExpressionVisitor
    {
        readonly Dictionary<ParameterExpression, ParameterExpression>? map;

        ParameterRebinder(Dictionary<ParameterExpression, ParameterExpression>? map)
        {
            this.map = map ?? new Dictionary<ParameterExpression, ParameterExpression>();
        }

        public static Expression ReplaceParameters(
            Dictionary<ParameterExpression, ParameterExpression>? map, Expression exp)
        {
            return new ParameterRebinder(map).Visit(exp);
        }

        protected override Expression VisitParameter(ParameterExpression p)
        {
            // Parameters absent from the map, such as those of nested lambdas, pass through
            // unchanged.
            if (map != null && map.TryGetValue(p, out ParameterExpression? replacement))
            {
                if (replacement != null) 
                    p = replacement;
            }

            return base.VisitParameter(p);
        }
    }
}
