/*
 * Builds and compiles a delegate that creates a TDestination and fills its writable properties
 * from a TSource. For each destination property it tries these sources in order: a scoped
 * converter, then a reverse scoped converter, then a source property with the same name, then a
 * nested source property found by depth-first search. The last two go through
 * PropertyMappingPipeline. Nested paths are read through BuildNullSafeChain, so a null link yields
 * a default value instead of throwing. A property that matches none of these stays unbound and
 * keeps the value its parameterless constructor set.
 */
using WelnoNix.Core.Mapper.Interfaces;
using WelnoNix.Core.Mapper.Pipeline;
using WelnoNix.Core.Mapper.Utils;
using System.Linq.Expressions;

namespace WelnoNix.Core.Mapper.Compiler;

public static class MapperCompiler
{
    /// <summary>
    /// Reflection and expression compilation run on every call; nothing is cached here.
    /// </summary>
    public static Func<TSource, TDestination> Compile<TSource, TDestination>(IMapperService service)
        where TSource : class
        where TDestination : class, new()
    {
        var srcType = typeof(TSource);
        var dstType = typeof(TDestination);
        var srcParam = Expression.Parameter(srcType, "src");

        var bindings = new List<MemberBinding>();

        foreach (var dstProp in dstType.GetProperties().Where(p => p.CanWrite))
        {
            // The converter lookup key comes from a synthetic d => d.Prop member access, not from
            // the property name directly.
            var dstPath = TypeUtils.GetPropertyPath(
                Expression.Property(Expression.Parameter(dstType, "d"), dstProp));

            var (converterLambda, converterDelegate) = service.TryGetScopedConverter(srcType, dstType, dstPath);
            // A forward scoped converter wins; the reverse one is looked up only when no forward
            // delegate exists for this key.
            if (converterDelegate == null)
                (converterLambda, converterDelegate) = service.TryGetScopedReverseConverter(srcType, dstType, dstPath);

            if (converterDelegate != null && converterLambda != null)
            {
                var converterBody = converterLambda.Body;
                // Conversion wrappers are peeled off so the body has the member's own type, for
                // example the boxing that a selector returning object adds around an int member.
                while (converterBody is UnaryExpression u
                       && (u.NodeType == ExpressionType.Convert || u.NodeType == ExpressionType.ConvertChecked))
                {
                    converterBody = u.Operand;
                }
                // Rebinds the converter lambda's parameter to srcParam so the selector body reads
                // from the object passed to the compiled delegate.
                var adjustedLambdaBody = new Visitors.ParameterReplacer(converterLambda.Parameters[0], srcParam).Visit(converterBody);

                // A collection that feeds a string property is joined with ", " and the converter
                // delegate is not called; for example, a List<int> holding 1, 2 and 3 becomes "1,
                // 2, 3".
                if (dstProp.PropertyType == typeof(string) && TypeUtils.IsCollection(adjustedLambdaBody.Type))
                {
                    var elementType = TypeUtils.GetElementType(adjustedLambdaBody.Type) ?? typeof(object);
                    Expression stringCollectionExpr = adjustedLambdaBody;
                    if (elementType != typeof(string))
                    {
                        var elemParam = Expression.Parameter(elementType, "e");
                        // Each non-string element is boxed to object before ToString is called, so
                        // value-type elements use the virtual call.
                        var toStringLambda = Expression.Lambda(Expression.Call(
                            Expression.Convert(elemParam, typeof(object)),
                            nameof(object.ToString), Type.EmptyTypes), elemParam);
                        stringCollectionExpr = Expression.Convert(
                            Expression.Call(typeof(Enumerable).GetMethods().First(m => m.Name == nameof(Enumerable.Select)
                                && m.GetParameters().Length == 2).MakeGenericMethod(elementType, typeof(string)),
                            adjustedLambdaBody, toStringLambda),
                            typeof(IEnumerable<string>));
                    }
                    else
                    {
                        // Elements that are already strings need at most a cast so that
                        // string.Join's IEnumerable<string> overload binds.
                        if (adjustedLambdaBody.Type != typeof(IEnumerable<string>))
                            stringCollectionExpr = Expression.Convert(adjustedLambdaBody, typeof(IEnumerable<string>));
                    }
                    var joinedCall = Expression.Call(typeof(string).GetMethod(
                        "Join", [typeof(string), typeof(IEnumerable<string>)])!,
                        Expression.Constant(", "), stringCollectionExpr);
                    bindings.Add(Expression.Bind(dstProp, joinedCall));
                    continue;
                }

                // The stored delegate is embedded as a constant and called with the selector's
                // value, which is cast back to the lambda's declared return type after the
                // unwrapping above.
                var convertedExpr = Expression.Invoke(Expression.Constant(converterDelegate), Expression.Convert(adjustedLambdaBody, converterLambda.ReturnType));
                Expression invokeExpr = convertedExpr;

                // A cast bridges a delegate result whose type differs from the property type, such
                // as object returned for a string property.
                if (convertedExpr.Type != dstProp.PropertyType)
                    invokeExpr = Expression.Convert(convertedExpr, dstProp.PropertyType);

                bindings.Add(Expression.Bind(dstProp, invokeExpr));
                continue;
            }

            // The match is exact and case-sensitive; the first property GetProperties returns with
            // that name is used.
            var srcProp = srcType.GetProperties()
                .FirstOrDefault(p => p.Name == dstProp.Name);
            Expression? expr = null;

            if (srcProp != null)
            {
                var srcAccess = Expression.Property(srcParam, srcProp);
                expr = PropertyMappingPipeline.BuildExpression(service, srcType, dstType, srcProp, dstProp, srcAccess);
            }
            else
            {
                // With no same-named property, nested readable properties are searched; for
                // example, a destination City can be found as src.Address.City.
                var chain = FindPropertyChain(srcType, dstProp.Name);
                if (chain is { Count: > 0 })
                {
                    var finalProp = chain[^1];
                    var nullSafeAccess = BuildNullSafeChain(srcParam, chain);
                    expr = PropertyMappingPipeline.BuildExpression(service, srcType, dstType, finalProp, dstProp, nullSafeAccess);
                }
                else if (converterLambda != null)
                {
                    var inv = Expression.Invoke(converterLambda, srcParam);
                    if (converterDelegate != null)
                    {
                        expr = Expression.Convert(
                            Expression.Invoke(Expression.Constant(converterDelegate), inv),
                            dstProp.PropertyType);
                    }
                    else
                    {
                        expr = inv.Type == dstProp.PropertyType ? inv : Expression.Convert(inv, dstProp.PropertyType);
                    }
                }
            }

            // A property with no resolved expression gets no binding and keeps whatever the
            // parameterless constructor assigned.
            if (expr != null)
            {
                bindings.Add(Expression.Bind(dstProp, expr));
            }
        }

        // Equivalent to new TDestination { ... } with every collected binding; the new()
        // constraint guarantees the constructor exists.
        var body = Expression.MemberInit(Expression.New(dstType), bindings);
        return Expression.Lambda<Func<TSource, TDestination>>(body, srcParam).Compile();
    }

    /// <summary>
    /// Folds the chain from left to right. Each step whose parent is a reference or Nullable type
    /// becomes parent == null ? default(child) : parent.child. For src.Address.City with a null
    /// Address this yields null; an int leaf under a null parent yields 0. An empty chain returns
    /// the root unchanged.
    /// </summary>
    private static Expression BuildNullSafeChain(Expression root, List<System.Reflection.PropertyInfo> chain)
    {
        if (chain.Count == 0) return root;

        var current = root;
        for (var i = 0; i < chain.Count; i++)
        {
            var prop = chain[i];
            var propertyAccess = Expression.Property(current, prop);

            if (IsNullableLike(current.Type))
            {
                current = Expression.Condition(
                    Expression.Equal(current, Expression.Constant(null, current.Type)),
                    Expression.Default(prop.PropertyType),
                    propertyAccess);
            }
            else
            {
                current = propertyAccess;
            }
        }

        return current;
    }

    /// <summary>
    /// True for reference types and Nullable&lt;T&gt;, the only types that can be compared with a
    /// null constant here.
    /// </summary>
    private static bool IsNullableLike(Type t)
        => !t.IsValueType || Nullable.GetUnderlyingType(t) != null;

    /// <summary>
    /// Depth counts properties in the path, so the default allows chains of at most six links; one
    /// visited set is shared by the whole search.
    /// </summary>
    private static List<System.Reflection.PropertyInfo>? FindPropertyChain(
        Type rootType, string targetPropertyName, int maxDepth = 6)
    {
        var visited = new HashSet<Type>();
        return Dfs(rootType, depth: 1, maxDepth, targetPropertyName, visited);
    }

    /// <summary>
    /// Treats a property as a navigation to another object when its type is a class other than
    /// string and not a collection.
    /// </summary>
    private static bool IsComplexNavigationProperty(System.Reflection.PropertyInfo prop) =>
        prop.PropertyType.IsClass && prop.PropertyType != typeof(string)
        && !prop.PropertyType.IsPrimitive
        && !TypeUtils.IsCollection(prop.PropertyType);

    /// <summary>
    /// When the property types differ, emits src == null ? nullOrDefault : service.Map&lt;SrcProp,
    /// DstProp&gt;(src); identical types go straight to the pipeline.
    /// </summary>
    private static Expression BuildNullSafeComplexMapping(
        IMapperService service,
        Type srcType, Type dstType,
        System.Reflection.PropertyInfo srcProp, System.Reflection.PropertyInfo dstProp,
        Expression srcAccess)
    {
        var srcPropType = srcProp.PropertyType;
        var dstPropType = dstProp.PropertyType;

        if (srcPropType == dstPropType)
        {
            return PropertyMappingPipeline.BuildExpression(service, srcType, dstType, srcProp, dstProp, srcAccess);
        }

        Expression defaultValue;
        if (dstPropType.IsValueType && Nullable.GetUnderlyingType(dstPropType) == null)
        {
            defaultValue = Expression.Default(dstPropType);
        }
        else
        {
            // A reference or Nullable destination gets a typed null constant so that both branches
            // of the condition share one type.
            defaultValue = Expression.Constant(null, dstPropType);
        }

        var nullCheck = Expression.Equal(srcAccess, Expression.Constant(null, srcPropType));

        // MakeGenericMethod throws when the property types break Map's class and new()
        // constraints, for example an int source or a string destination, and the catch then falls
        // back to the pipeline.
        try
        {
            // The single-parameter Map overload is Map<TSource, TDestination>(TSource); the
            // service instance is captured as a constant in the tree.
            var mapMethod = typeof(IMapperService).GetMethods()
                .First(m => m.Name == nameof(IMapperService.Map) && m.GetParameters().Length == 1)
                .MakeGenericMethod(srcPropType, dstPropType);
            var mapCall = Expression.Call(
                Expression.Constant(service),
                mapMethod,
                srcAccess);

            Expression mapCallConverted = mapCall;
            if (mapCall.Type != defaultValue.Type)
            {
                mapCallConverted = Expression.Convert(mapCall, defaultValue.Type);
            }

            return Expression.Condition(nullCheck, defaultValue, mapCallConverted);
        }
        catch
        {
            return PropertyMappingPipeline.BuildExpression(service, srcType, dstType, srcProp, dstProp, srcAccess);
        }
    }

    /// <summary>
    /// Searches depth-first in the order GetProperties returns. A property whose name matches is
    /// returned before its own type is entered, and the first hit wins even if a shorter path
    /// exists elsewhere. A type already visited on any earlier branch is not searched again, which
    /// also ends cycles. String properties are never descended into.
    /// </summary>
    private static List<System.Reflection.PropertyInfo>? Dfs(
        Type currentType, int depth, int maxDepth,
        string targetPropertyName, HashSet<Type> visited)
    {
        if (depth > maxDepth) return null;
        if (visited.Contains(currentType)) return null;
        visited.Add(currentType);

        var props = currentType.GetProperties().Where(p => p.CanRead);

        foreach (var p in props)
        {
            if (p.Name == targetPropertyName)
                return [p];

            if (p.PropertyType.IsClass && p.PropertyType != typeof(string))
            {
                var childPath = Dfs(p.PropertyType, depth + 1, maxDepth, targetPropertyName, visited);
                if (childPath is not null)
                    return [p, .. childPath];
            }
        }

        return null;
    }
}
