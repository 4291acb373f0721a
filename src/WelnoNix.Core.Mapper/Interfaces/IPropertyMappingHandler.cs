/*
 * One strategy that may build, or return null for, the expression assigning a destination property
 * from a source access.
 */
using System.Linq.Expressions;
using System.Reflection;

namespace WelnoNix.Core.Mapper.Interfaces;

public interface IPropertyMappingHandler
{
    Expression? TryBuild(
        IMapperService service,
        Type srcType,
        Type dstType,
        PropertyInfo srcProp,
        PropertyInfo dstProp,
        Expression srcAccess);
}
