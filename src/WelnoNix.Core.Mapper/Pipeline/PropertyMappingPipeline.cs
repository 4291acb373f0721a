/*
 * Builds the expression for one destination property. It asks a fixed list of handlers in turn,
 * takes the first result that is not null, and adds a null guard when the handler did not supply
 * one.
 */
using System.Linq.Expressions;
using System.Reflection;
using WelnoNix.Core.Mapper.Handlers;
using WelnoNix.Core.Mapper.Interfaces;

namespace WelnoNix.Core.Mapper.Pipeline;

public static class PropertyMappingPipeline
{
    /// <summary>
    /// Order matters: a scoped converter overrides plain assignment, and the scalar converter runs
    /// last, after the assignment, collection, nested-object and global-converter handlers have
    /// declined.
    /// </summary>
    private static readonly List<IPropertyMappingHandler> Handlers = new()
        {
            new ScopedConverterHandler(), // FIRST (custom awareness)
            new DirectAssignmentHandler(),
            new CollectionHandler(),
            new ComplexObjectHandler(),
            new GlobalConverterHandler(),
            new ConvertibleHandler(),   
        };
    public static Expression? BuildExpression(IMapperService service, Type srcType, Type dstType, PropertyInfo srcProp, PropertyInfo dstProp, Expression srcAccess)
    {
        foreach (var handler in Handlers)
        {
            var expr = handler.TryBuild(service, srcType, dstType, srcProp, dstProp, srcAccess);
            if (expr != null)
                return WrapNullCheckIfNeeded(srcProp, dstProp, srcAccess, expr);
        }
        // Null means no handler could map this property pair.
        return null;
    }
    private static Expression WrapNullCheckIfNeeded(PropertyInfo srcProp, PropertyInfo dstProp, Expression srcAccess, Expression expr)
    {
        // No guard is added for non-nullable value-type sources, which cannot be null, or for
        // conditionals, which already carry their own guard.
        if ((srcProp.PropertyType.IsValueType && Nullable.GetUnderlyingType(srcProp.PropertyType) == null) || expr is ConditionalExpression)
            return expr;

        var nullCheck = Expression.Equal(srcAccess, Expression.Constant(null, srcProp.PropertyType));
        Expression defaultValue;
        // e.g. a null string source gives 0 for an int destination and null for an int? or string
        // destination.
        if (!dstProp.PropertyType.IsValueType || Nullable.GetUnderlyingType(dstProp.PropertyType) != null)
            defaultValue = Expression.Constant(null, dstProp.PropertyType);
        else
            defaultValue = Expression.Default(dstProp.PropertyType);

        Expression actualExpr = expr;
        if (expr.Type != dstProp.PropertyType)
            actualExpr = Expression.Convert(expr, dstProp.PropertyType);

        return Expression.Condition(nullCheck, defaultValue, actualExpr);
    }
}
