/*
 * Handles the simplest case: when the destination property type accepts the source type by
 * assignment, the source access expression itself is the result, with no conversion.
 */
using System.Linq.Expressions;
using System.Reflection;
using WelnoNix.Core.Mapper.Interfaces;

namespace WelnoNix.Core.Mapper.Handlers;

public class DirectAssignmentHandler : IPropertyMappingHandler
    {
        public Expression? TryBuild(IMapperService service, Type srcType, Type dstType, PropertyInfo srcProp, PropertyInfo dstProp, Expression srcAccess)
        {
            if (!dstProp.PropertyType.IsAssignableFrom(srcProp.PropertyType))
                return null;

            return srcAccess;
        }
    }
