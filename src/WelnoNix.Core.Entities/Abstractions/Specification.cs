/*
 * Subclasses supply a boolean expression tree, and IsSatisfiedBy compiles and runs it against one
 * entity.
 */
using System.Diagnostics.CodeAnalysis;
using System.Linq.Expressions;

namespace WelnoNix.Core.Entities.Abstractions;

[ExcludeFromCodeCoverage]
public abstract class Specification<T>
{
    public abstract Expression<Func<T, bool>> ConditionExpression { get; }

    public bool IsSatisfiedBy(T entity)
    {
        // The expression is compiled again on every call; no delegate is cached.
        return ConditionExpression.Compile().Invoke(entity);
    }
}
