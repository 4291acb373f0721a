/*
 * Converts a value to T with Convert.ChangeType under the current culture, and lets any exception
 * reach the caller.
 */
using System.Globalization;

namespace WelnoNix.Core.Mapper.Helpers;

public static class SafeChangeTypeHelper
{
    public static T? ChangeType<T>(object value)
    {
        return (T?)Convert.ChangeType(value, typeof(T), CultureInfo.CurrentCulture);
    }
}
