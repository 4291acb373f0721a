/*
 * Converts between scalar types that TypeUtils reports as convertible, by emitting into the
 * expression tree a call to one of three private static helpers. String and decimal have their own
 * currency-style parse and format paths. All other pairs go through a generic converter that boxes
 * the source and falls back to default instead of failing on the cases it handles. Parsing and
 * formatting use the current culture, so results depend on the thread culture at mapping time.
 */
using System.Globalization;
using System.Linq.Expressions;
using System.Reflection;
using WelnoNix.Core.Mapper.Helpers;
using WelnoNix.Core.Mapper.Interfaces;
using WelnoNix.Core.Mapper.Utils;

namespace WelnoNix.Core.Mapper.Handlers;

public class ConvertibleHandler : IPropertyMappingHandler
    {
        public Expression? TryBuild(IMapperService service, Type srcType, Type dstType, PropertyInfo srcProp, PropertyInfo dstProp, Expression srcAccess)
        {
            if (!TypeUtils.IsConvertible(srcProp.PropertyType, dstProp.PropertyType))
                return null;

            // Special case: string → decimal
            if (srcProp.PropertyType == typeof(string) && dstProp.PropertyType == typeof(decimal))
            {
                // The helpers are private, so they are found with NonPublic | Static binding
                // flags.
                return Expression.Convert(
                    Expression.Call(
                        typeof(ConvertibleHandler).GetMethod(nameof(ParseDecimalSafe), BindingFlags.NonPublic | BindingFlags.Static)!,
                        srcAccess),
                    dstProp.PropertyType);
            }

            // Special case: decimal → string
            if (srcProp.PropertyType == typeof(decimal) && dstProp.PropertyType == typeof(string))
            {
                return Expression.Convert(
                    Expression.Call(
                        typeof(ConvertibleHandler).GetMethod(nameof(FormatDecimalSafe), BindingFlags.NonPublic | BindingFlags.Static)!,
                        srcAccess),
                    dstProp.PropertyType);
            }

            // Generic safe conversion
            return Expression.Convert(
                Expression.Call(
                    typeof(ConvertibleHandler)
                        .GetMethod(nameof(SafeChangeType), BindingFlags.NonPublic | BindingFlags.Static)!
                        .MakeGenericMethod(dstProp.PropertyType),
                    Expression.Convert(srcAccess, typeof(object))),
                dstProp.PropertyType);
        }
        /// <summary>
        /// Null, empty or whitespace input, and text that does not parse as currency in the current
        /// culture, all give 0 instead of throwing; e.g. "abc" maps to 0m.
        /// </summary>
        private static decimal ParseDecimalSafe(string input)
        {
            if (string.IsNullOrWhiteSpace(input))
                return 0;

            return decimal.TryParse(input, NumberStyles.Currency, CultureInfo.CurrentCulture, out var result)
                ? result
                : 0;
        }

        private static string FormatDecimalSafe(decimal value)
        {
            // The "C" format adds the culture's currency symbol and rounds to its currency decimal
            // digits, so the text can hold fewer digits than the value.
            return value.ToString("C", CultureInfo.CurrentCulture);
        }
        /// <summary>
        /// Target types are checked in a fixed order: string, decimal, int and double first, then
        /// Nullable&lt;T&gt;, then any IConvertible source. Anything else gives default.
        /// </summary>
        private static T? SafeChangeType<T>(object? value)
        {
            if (value == null)
                return default;

            var TDest = typeof(T);

            // Direct conversion for common types
            if (TDest == typeof(string))
                return (T?)(object)value.ToString()!;

            if (TDest == typeof(decimal))
            {
                if (value is decimal d)
                    return (T?)(object)d;
                // NumberStyles.Any allows currency symbols, group separators and exponents, so
                // under a culture with comma grouping "1,234" parses to 1234m. A failed parse
                // gives 0, not an exception.
                if (decimal.TryParse(value.ToString(), NumberStyles.Any, CultureInfo.CurrentCulture, out var result))
                    return (T?)(object)result;
                return default;
            }

            if (TDest == typeof(int))
            {
                if (value is int i)
                    return (T?)(object)i;
                if (int.TryParse(value.ToString(), NumberStyles.Any, CultureInfo.CurrentCulture, out var result))
                    return (T?)(object)result;
                return default;
            }

            if (TDest == typeof(double))
            {
                if (value is double dbl)
                    return (T?)(object)dbl;
                if (double.TryParse(value.ToString(), NumberStyles.Any, CultureInfo.CurrentCulture, out var result))
                    return (T?)(object)result;
                return default;
            }

            // Nullable types
            var underlyingType = Nullable.GetUnderlyingType(TDest);
            if (underlyingType != null)
            {
                // A blank source becomes null for a nullable target, rather than being sent to a
                // conversion.
                if (string.IsNullOrWhiteSpace(value.ToString())) return default;
                try
                {
                    // Reflection closes the helper over the underlying type. An exception thrown
                    // inside it comes back wrapped by Invoke and is caught below, giving null.
                    return (T?)typeof(SafeChangeTypeHelper)
                        .GetMethod(nameof(SafeChangeTypeHelper.ChangeType), BindingFlags.Public | BindingFlags.Static)!
                        .MakeGenericMethod(underlyingType)
                        .Invoke(null, [value]);
                }
                catch { return default; }
            }

            // Try standard IConvertible conversions
            if (value is IConvertible)
            {
                // Format, overflow and invalid-cast errors are caught and give default.
                try { return (T?)Convert.ChangeType(value, TDest, CultureInfo.CurrentCulture); }
                catch { return default; }
            }

            return default;
        }
    }
