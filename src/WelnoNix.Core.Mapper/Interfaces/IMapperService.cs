/*
 * Contract of the service that MapperCompiler reads scoped converters from and calls for nested
 * objects. It offers synchronous and asynchronous mapping to new or existing destinations, plus
 * converter registration.
 */
using System.Linq.Expressions;

namespace WelnoNix.Core.Mapper.Interfaces;

public interface IMapperService
{
    TDestination Map<TSource, TDestination>(TSource source)
        where TSource : class
        where TDestination : class, new();

    Task<TDestination> MapAsync<TSource, TDestination>(TSource source, CancellationToken ct = default)
        where TSource : class
        where TDestination : class, new();

    TDestination Map<TSource, TDestination>(TSource source, TDestination existing)
        where TSource : class
        where TDestination : class, new();

    TDestination Map<TSource, TDestination>(TSource source, Func<TSource, TDestination> resolveExisting)
        where TSource : class
        where TDestination : class, new();

    Task<TDestination> MapToExistingAsync<TSource, TDestination>(
        TSource source,
        Func<TSource, CancellationToken, Task<TDestination>> resolveExistingAsync,
        CancellationToken ct = default)
        where TSource : class
        where TDestination : class, new();

    /// <summary>
    /// Registers a plain from/to function with no property selectors, unlike the scoped converters
    /// below.
    /// </summary>
    void RegisterConverter<TFrom, TTo>(Func<TFrom, TTo> converter);

    /// <summary>
    /// Pairs a source and a destination property selector with a function from the source property
    /// type to the destination property type.
    /// </summary>
    void RegisterScopedConverter<TSource, TDestination, TSourceProp, TDestProp>(
        Expression<Func<TSource, TSourceProp>> sourceProp,
        Expression<Func<TDestination, TDestProp>> destProp,
        Func<TSourceProp, TDestProp> converter);

    /// <summary>
    /// The reverse variant takes a function in the opposite direction, from the destination
    /// property type to the source property type.
    /// </summary>
    void RegisterScopedConverterReverse<TSource, TDestination, TSourceProp, TDestProp>(
        Expression<Func<TSource, TSourceProp>> sourceProp,
        Expression<Func<TDestination, TDestProp>> destProp,
        Func<TDestProp, TSourceProp> reverseConverter);

    (LambdaExpression? lambda, Delegate? del) TryGetScopedConverter(Type srcType, Type dstType, string destPropKey);
    (LambdaExpression? lambda, Delegate? del) TryGetScopedReverseConverter(Type srcType, Type dstType, string srcPropKey);

    TDestination MapWithOutCache<TSource, TDestination>(TSource source)
        where TSource : class
        where TDestination : class, new();
}
