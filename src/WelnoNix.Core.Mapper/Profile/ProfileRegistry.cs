/*
 * Collects converter registrations for the mapper service by creating and committing a builder for
 * every property pair it is given.
 */
using System.Linq.Expressions;
using WelnoNix.Core.Mapper.Interfaces;

namespace WelnoNix.Core.Mapper.Profile;

public class ProfileRegistry(IMapperService mapper) : IProfileRegistry
{
    private IMapperService _mapper = mapper;

    public ConverterBuilder<TSource, TDestination>
        AddConverter<TSource, TDestination>(
            Expression<Func<TSource, object?>> sourceProp,
            Expression<Func<TDestination, object?>> destProp,
            Func<object?, object?> forward, Func<object?, object?>? reverse = null)
     {
        // The forward direction is committed at once; a reverse converter is registered only when
        // one is supplied.
        var commit = new ConverterBuilder<TSource, TDestination>(_mapper, sourceProp, destProp, forward!).Commit();
        if (reverse != null)
            commit.ReverseMapper(reverse!);    
        return commit;
    }

    /// <summary>
    /// Registers identity converters in both directions, for pairs whose values need no conversion.
    /// </summary>
    public void AddMaps<TSource, TDestination>(params (Expression<Func<TSource, object?>>, Expression<Func<TDestination, object?>>)[] maps)
    {
        foreach (var (src, dst) in maps)
            new ConverterBuilder<TSource, TDestination>(_mapper, src, dst, v => v)
                .Commit()
                .ReverseMapper(v => v);
    }
    /// <summary>
    /// Each triple registers only its forward converter; no reverse mapping is added.
    /// </summary>
    public void AddMaps<TSource, TDestination>(
    params (Expression<Func<TSource, object?>> Source,
            Expression<Func<TDestination, object?>> Destination, Func<object?, object?> Converter)[] maps)
    {
        foreach (var (src, dst, converter) in maps)
            new ConverterBuilder<TSource, TDestination>(_mapper, src, dst, converter!)
                .Commit();
    }
}
