/*
 * Looks up a converter registered for one destination property of a given source and destination
 * type pair, and invokes it as a constant delegate.
 */
using System.Linq.Expressions;
using System.Reflection;
using WelnoNix.Core.Mapper.Interfaces;

namespace WelnoNix.Core.Mapper.Handlers;

public class ScopedConverterHandler : IPropertyMappingHandler
    {
        public Expression? TryBuild(IMapperService service, Type srcType, Type dstType, PropertyInfo srcProp, PropertyInfo dstProp, Expression srcAccess)
        {
            // Look for a scoped converter registered for the destination property.
            var (_ ,converterObj) = service.TryGetScopedConverter(srcType, dstType, dstProp.Name);
            // Declines when nothing is registered, so the pipeline moves on to the next handler.
            if (converterObj is not Delegate converter)
                return null;

            var paramType = converter.Method.GetParameters()[0].ParameterType;

            Expression convertArg = srcAccess;
            // The cast is added only when the types differ, so no redundant Convert node appears.
            if (convertArg.Type != paramType)
                convertArg = Expression.Convert(convertArg, paramType);

            var invocation = Expression.Invoke(Expression.Constant(converter), convertArg);
            // The result is not a conditional, so for a source that can be null the pipeline wraps
            // it in a null check, and the converter is not called for a null value.
            return Expression.Convert(invocation, dstProp.PropertyType);
        }
    }
