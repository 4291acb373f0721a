/*
 * Adds a fluent ReverseMap step that registers an identity reverse converter on a builder and
 * returns that same builder for chaining.
 */
using System.Linq.Expressions;
using WelnoNix.Core.Mapper.Profile;

namespace WelnoNix.Core.Mapper.Extensions;

public static class ConverterBuilderExtensions
    {
        public static ConverterBuilder<TSource, TDestination> ReverseMap<TSource, TDestination>(
            this ConverterBuilder<TSource, TDestination> builder)
        {
            builder.ReverseMapper(v => v);
            return builder;
        }
    }
