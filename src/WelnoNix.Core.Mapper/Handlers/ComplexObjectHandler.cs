/*
 * Maps a nested object property by invoking a child mapper that the mapper service compiles for
 * the two property types, with a guard for a null source.
 */
using System.Linq.Expressions;
using System.Reflection;
using WelnoNix.Core.Mapper.Interfaces;
using WelnoNix.Core.Mapper.Utils;

namespace WelnoNix.Core.Mapper.Handlers;

public class ComplexObjectHandler : IPropertyMappingHandler
    { 
        public Expression? TryBuild(IMapperService service, Type srcType, Type dstType, PropertyInfo srcProp, PropertyInfo dstProp, Expression srcAccess)
        {
            if (!TypeUtils.IsComplex(srcProp.PropertyType) || !TypeUtils.IsComplex(dstProp.PropertyType))
                return null;

            try
            {
                // Any failure here, including a run-time binding error on the dynamic call, is
                // caught below and becomes null, so the next handler is tried.
                dynamic? childMapper = ((dynamic)service).GetOrCompileMapper(srcProp.PropertyType, dstProp.PropertyType);

                if (childMapper is not Delegate del)
                    return null;

                var invocation = Expression.Invoke(Expression.Constant(del), srcAccess);

                var nullCheck    = Expression.Equal(srcAccess, Expression.Constant(null, srcProp.PropertyType));
                // A value-type destination gets default(T) because it cannot hold a null constant.
                var defaultValue = (dstProp.PropertyType.IsValueType)
                                   ? (Expression)Expression.Default(dstProp.PropertyType)
                                   : Expression.Constant(null, dstProp.PropertyType);

                Expression actualExpr = invocation;
                // The delegate's declared return type may differ from the property type, for
                // example object, so the result is cast.
                if (invocation.Type != dstProp.PropertyType)
                    actualExpr = Expression.Convert(invocation, dstProp.PropertyType);

                return Expression.Condition(nullCheck, defaultValue, actualExpr);
            }
            catch (Exception)
            {
               return null;
            }
           
        }
    }
