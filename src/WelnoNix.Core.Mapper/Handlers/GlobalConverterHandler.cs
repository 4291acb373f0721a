/*
 * Uses a converter registered globally for a pair of property types. The source is cast to the
 * converter's parameter type, and the result is cast to the destination type.
 */
using System.Linq.Expressions;
using System.Reflection;
using WelnoNix.Core.Mapper.Interfaces;

namespace WelnoNix.Core.Mapper.Handlers;

public class GlobalConverterHandler : IPropertyMappingHandler
    {
        public Expression? TryBuild(IMapperService service, Type srcType, Type dstType, PropertyInfo srcProp, PropertyInfo dstProp, Expression srcAccess)
        {
            dynamic? converter = ((dynamic)service).TryGetGlobalConverter(srcProp.PropertyType, dstProp.PropertyType);

            if (converter is not Delegate del)
                return null;

            // Only the first parameter is read, so the delegate is treated as taking one argument.
            var converterParam = del.Method.GetParameters()[0].ParameterType;

            var invocation = Expression.Invoke(Expression.Constant(del), Expression.Convert(srcAccess, converterParam));
            return Expression.Convert(invocation, dstProp.PropertyType);
        }
    }
