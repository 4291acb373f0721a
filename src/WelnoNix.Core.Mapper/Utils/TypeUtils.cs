/*
 * Reflection helpers for expression-tree mapping: they detect collections and their element types,
 * judge whether elements can be mapped or values converted, read a dotted property path from a
 * member-access body, and build Select, ToList and AsQueryable calls. The builders chain, since
 * BuildSelectCall output feeds BuildToListCall, whose output may feed BuildAsQueryableCall.
 */
namespace WelnoNix.Core.Mapper.Utils;

using System.Linq.Expressions;
using System.Reflection;

    public static class TypeUtils
    {
        /// <summary>
        /// Open generic method definitions are looked up once at type initialization and closed per
        /// call with MakeGenericMethod.
        /// </summary>
        private static readonly MethodInfo SelectGeneric = typeof(System.Linq.Enumerable).GetMethods()
            .First(m => m.Name == "Select" && m.GetParameters().Length == 2);

        private static readonly MethodInfo ToListGeneric = typeof(System.Linq.Enumerable).GetMethods()
            .First(m => m.Name == "ToList" && m.GetParameters().Length == 1);

        private static readonly MethodInfo AsQueryableGeneric = typeof(System.Linq.Queryable).GetMethods()
            .First(m => m.Name == "AsQueryable" && m.GetParameters().Length == 1);

        public static string GetPropertyPath(Expression expr)
        {
            // expr es p => p.Prop1.Prop2; devuelve "Prop1.Prop2"
            var stack = new Stack<string>();
            // Walks from the outermost member inward, so for p => p.Address.City it pushes City,
            // then Address, and stops at the parameter p; enumerating the stack top-first yields
            // "Address.City". Convert nodes, such as boxing to object, are skipped, and a body
            // with no member access gives an empty string.
            while (true)
            {
                if (expr is MemberExpression m)
                {
                    stack.Push(m.Member.Name);
                    expr = m.Expression!;
                }
                else if (expr is UnaryExpression { NodeType: ExpressionType.Convert or ExpressionType.ConvertChecked } u)
                {
                    expr = u.Operand;
                }
                else
                    break;
            }

            return string.Join('.', stack);
        }

        /// <summary>
        /// Strings are excluded even though they are IEnumerable&lt;char&gt;. The assignability
        /// check rejects single-argument generics that only look like collections:
        /// Nullable&lt;int&gt; yields element type int, but IEnumerable&lt;int&gt; is not
        /// assignable from it, so the result is false.
        /// </summary>
        public static bool IsCollection(Type t) =>
        t != typeof(string) && GetElementType(t) is { } elementType &&
        typeof(System.Collections.Generic.IEnumerable<>).MakeGenericType(elementType).IsAssignableFrom(t);

        // El compilador solo mapea elementos que son clases con constructor sin parámetros
        public static bool CanMapElements(Type? src, Type? dst) =>
            src is { IsClass: true } && dst is { IsClass: true } && dst.GetConstructor(Type.EmptyTypes) != null;

/// <summary>
/// Arrays give their element type, and any generic with exactly one type argument gives that
/// argument. Other types fall back to the first IEnumerable&lt;T&gt; interface found, and the
/// result is null when none applies.
/// </summary>
public static Type? GetElementType(Type t)
{
    // Handle arrays first
    if (t.IsArray)
        return t.GetElementType();

    // Handle direct generic collections (List<T>, etc.)
    if (t.IsGenericType)
    {
        var genericArgs = t.GetGenericArguments();
        if (genericArgs.Length == 1)
            return genericArgs.FirstOrDefault();
    }

    // Handle non-generic collections that implement specific interfaces
    var enumerable = t.GetInterfaces()
        .FirstOrDefault(i => i.IsGenericType &&
                            i.GetGenericTypeDefinition() == typeof(System.Collections.Generic.IEnumerable<>));
    
    return enumerable?.GetGenericArguments().FirstOrDefault();
}

        public static bool IsQueryable(Type t)
        {
            return t.IsGenericType && t.GetGenericTypeDefinition() == typeof(IQueryable<>);
        }

        public static bool IsComplex(Type t) => t != typeof(string) && !t.IsPrimitive && !t.IsEnum && !IsCollection(t) && t.IsClass;

        public static bool IsConvertible(Type src, Type dst)
        {
            if (dst.IsAssignableFrom(src)) return true;
            // Any string on either side counts as convertible, as does any pair of IConvertible
            // types such as int to decimal.
            if (src == typeof(string) || dst == typeof(string)) return true;
            if (typeof(IConvertible).IsAssignableFrom(src) && typeof(IConvertible).IsAssignableFrom(dst)) return true;
            return false;
        }

        public static MethodCallExpression BuildSelectCall(Expression srcEnumerable, Delegate elemMapper,
                                          Type srcElem, Type dstElem)
        {
            var selectMethod = SelectGeneric.MakeGenericMethod(srcElem, dstElem);
            
            // Crear parámetro para el lambda
            var param = Expression.Parameter(srcElem, "e");
            
            // Crear expresión que invoque el delegate mapper
            var body = Expression.Invoke(
                Expression.Constant(elemMapper),
                param
            );
            
            // Crear lambda: e => mapper(e)
            var lambda = Expression.Lambda(body, param);
            
            // Crear la llamada Select(srcEnumerable, lambda)
            return Expression.Call(selectMethod, srcEnumerable, lambda);
        }

        public static MethodCallExpression BuildToListCall(Expression selectCall, Type dstElem)
        {
            var toListMethod = ToListGeneric.MakeGenericMethod(dstElem);
            return Expression.Call(toListMethod, selectCall);
        }

        public static MethodCallExpression BuildAsQueryableCall(Expression toListCall, Type dstElem)
        {
            var asQueryableMethod = AsQueryableGeneric.MakeGenericMethod(dstElem);
            return Expression.Call(asQueryableMethod, toListCall);
        }
    }
