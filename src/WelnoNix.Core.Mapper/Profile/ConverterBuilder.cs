/*
 * Registers a converter for one source property and one destination property, given as untyped
 * lambdas plus an untyped Func<object, object>. Commit and ReverseMapper use reflection to close a
 * private generic method over each lambda's declared return type. That method rebuilds strongly
 * typed lambdas from the same bodies and parameters and passes them to the mapper service,
 * together with a wrapper that casts the converter's result. Both methods return the builder for
 * chaining, and each call makes a new registration.
 */
using System.Linq.Expressions;
using System.Reflection;
using WelnoNix.Core.Mapper.Interfaces;

namespace WelnoNix.Core.Mapper.Profile;

public class ConverterBuilder<TSource, TDestination>
{
    private readonly IMapperService _mapper;
    private readonly LambdaExpression _srcExpr;
    private readonly LambdaExpression _dstExpr;
    private readonly Func<object, object> _converter;

    internal ConverterBuilder(IMapperService mapper, LambdaExpression srcExpr, LambdaExpression dstExpr, Func<object, object> converter)
    {
        _mapper = mapper;
        _srcExpr = srcExpr;
        _dstExpr = dstExpr;
        _converter = converter;
    }

    public ConverterBuilder<TSource, TDestination> Commit()
    {
        // The declared return type is the type the rebuilt typed lambda's body must match.
        Type TSourceProp = _srcExpr.ReturnType;
        Type TDestProp = _dstExpr.ReturnType;

        var method = typeof(ConverterBuilder<TSource, TDestination>)
            .GetMethod(nameof(CommitTyped), BindingFlags.NonPublic | BindingFlags.Instance)!
            .MakeGenericMethod(TSourceProp, TDestProp);

        // Invoke wraps any exception thrown during registration in a TargetInvocationException.
        method.Invoke(this, null);    
        return this;
    }
    private void CommitTyped<TSourceProp, TDestProp>()
    {
        // The result is cast to TDestProp, so a converter that returns another type fails with an
        // InvalidCastException when the mapping runs.
        Func<TSourceProp, TDestProp> converterWithFunc = (v) => (TDestProp)_converter(v!)!;
        _mapper.RegisterScopedConverter<TSource, TDestination, TSourceProp, TDestProp>
            (Expression.Lambda<Func<TSource, TSourceProp>>(_srcExpr.Body, _srcExpr.Parameters),
             Expression.Lambda<Func<TDestination, TDestProp>>(_dstExpr.Body, _dstExpr.Parameters),
             converterWithFunc);
    }
    public ConverterBuilder<TSource, TDestination> ReverseMapper(Func<object, object> reverseConverter)
    {
        Type TSourceProp = _srcExpr.ReturnType;
        Type TDestProp = _dstExpr.ReturnType;

        var method = typeof(ConverterBuilder<TSource, TDestination>)
            .GetMethod(nameof(ConverterBuilder<TSource, TDestination>.ReverseTyped), BindingFlags.NonPublic | BindingFlags.Instance)!
        .MakeGenericMethod(TSourceProp, TDestProp);

        method.Invoke(this, [reverseConverter]);
        return this;
    }
    private void ReverseTyped<TSourceProp, TDestProp>(Func<object, object> reverseConverter)
    {
        // Uses the same expressions as the forward direction, but this converter maps a
        // destination-property value back to a source-property value.
        Func<TDestProp, TSourceProp> converterWithFunc = (v) => (TSourceProp)reverseConverter(v!)!;

        _mapper.RegisterScopedConverterReverse<TSource, TDestination, TSourceProp, TDestProp>
            (Expression.Lambda<Func<TSource, TSourceProp>>(_srcExpr.Body, _srcExpr.Parameters),
             Expression.Lambda<Func<TDestination, TDestProp>>(_dstExpr.Body, _dstExpr.Parameters),
             converterWithFunc);    
    }
}
