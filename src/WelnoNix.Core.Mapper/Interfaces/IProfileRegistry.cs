/*
 * Profile registration: converters and property maps are declared with selectors returning object
 * and converter functions over object, so values pass through boxed, and AddConverter returns a
 * ConverterBuilder.
 */
using WelnoNix.Core.Mapper.Profile;
using System.Linq.Expressions;

namespace WelnoNix.Core.Mapper.Interfaces;

public interface IProfileRegistry
{
    ConverterBuilder<TSource, TDestination> AddConverter<TSource, TDestination>(
        Expression<Func<TSource, object>> sourceProp,
        Expression<Func<TDestination, object>> destProp,
        Func<object, object> forward,
        Func<object, object>? reverse = null);

    void AddMaps<TSource, TDestination>(
        params (Expression<Func<TSource, object>> Source, Expression<Func<TDestination, object>> Destination)[] maps);

    void AddMaps<TSource, TDestination>(
        params (Expression<Func<TSource, object>> Source, Expression<Func<TDestination, object>> Destination, Func<object, object> Converter)[] maps);
}
