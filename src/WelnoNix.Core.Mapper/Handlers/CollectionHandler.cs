/*
 * Maps a collection property to a collection property. Each element goes through an element mapper
 * compiled by the mapper service, the results become a list, and that list is reshaped into the
 * destination collection type. A null source collection maps to null.
 */
using System.Linq.Expressions;
using System.Reflection;
using WelnoNix.Core.Mapper.Interfaces;
using WelnoNix.Core.Mapper.Utils;

namespace WelnoNix.Core.Mapper.Handlers;

public class CollectionHandler : IPropertyMappingHandler
    {
        public Expression? TryBuild(IMapperService service, Type srcType, Type dstType, PropertyInfo srcProp, PropertyInfo dstProp, Expression srcAccess)
        {
            if (!TypeUtils.IsCollection(srcProp.PropertyType) || !TypeUtils.IsCollection(dstProp.PropertyType))
                return null;

            var TSource = TypeUtils.GetElementType(srcProp.PropertyType);
            var TDest = TypeUtils.GetElementType(dstProp.PropertyType);

            if (!TypeUtils.CanMapElements(TSource, TDest))
                return null;

            // Bound at run time through dynamic. A null service, or a result that is not a
            // delegate, makes this handler decline so the pipeline tries the next one.
            dynamic? compiled = ((dynamic?)service)?.GetOrCompileMapper(TSource, TDest);
            if (compiled is not Delegate del)
                return null;

            var selectCall             = TypeUtils.BuildSelectCall(Expression.Convert(srcAccess, typeof(IEnumerable<>).MakeGenericType(TSource)), del, TSource, TDest);
            MethodCallExpression toList= TypeUtils.BuildToListCall(selectCall, TDest);
            // The shape is chosen in order: a queryable gets AsQueryable, an array gets ToArray,
            // and a type the list already fits is cast (e.g. IEnumerable<T>). Otherwise the
            // constructor taking IEnumerable<T> is called (e.g. HashSet<T>).
            Expression destFinal       = TypeUtils.IsQueryable(dstProp.PropertyType)
                                       ? TypeUtils.BuildAsQueryableCall(toList, TDest)
                                       : dstProp.PropertyType.IsArray
                                       ? Expression.Call(typeof(Enumerable), nameof(Enumerable.ToArray), [TDest], toList)
                                       : dstProp.PropertyType.IsAssignableFrom(toList.Type)
                                       ? Expression.Convert(toList, dstProp.PropertyType)
                                       : Expression.New(dstProp.PropertyType.GetConstructor([typeof(IEnumerable<>).MakeGenericType(TDest!)])!, toList);

            var nullCheck    = Expression.Equal(srcAccess, Expression.Constant(null, srcProp.PropertyType));
            var defaultValue = Expression.Constant(null, dstProp.PropertyType);

            // Returning a conditional also tells the pipeline not to add its own null check.
            return Expression.Condition(nullCheck, defaultValue, destFinal);
        }
    }
