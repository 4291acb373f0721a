/*
 * Bulk-registers pairs of properties on two types as identity converters that run in both
 * directions, using the registry's AddConverter and the builder's reverse step.
 */
using System.Linq.Expressions;
using WelnoNix.Core.Mapper.Interfaces;

namespace WelnoNix.Core.Mapper.Extensions;

public static class ProfileRegistryExtensions
{
    public static void AddMaps<TSource, TDestination>(
        this IProfileRegistry registry,
        params (Expression<Func<TSource, object?>>, Expression<Func<TDestination, object?>>)[] maps)
    {
        // Each pair gets an identity forward converter with no reverse argument and is committed,
        // then gets an identity converter back from the destination property to the source
        // property.
        foreach (var (src, dst) in maps)
            registry.AddConverter<TSource, TDestination>(src, dst, v => v, null)
                .Commit()
                .ReverseMapper(v => v);
    }
}
