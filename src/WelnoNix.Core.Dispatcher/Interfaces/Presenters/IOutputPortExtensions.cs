using System.Reflection;

namespace WelnoNix.Core.Dispatcher.Interfaces.Presenters;

/// <summary>
/// Extension methods for IOutputPort interface.
/// </summary>
public static class IOutputPortExtensions
{
    /// <summary>
    /// Gets the result from an output port.
    /// </summary>
    /// <param name="outputPort">The output port instance.</param>
    /// <returns>The result object, or null when outputPort is null or has no public Result property.</returns>
    public static object? GetResult(this object outputPort)
    {
        // Extension calls on a null receiver still reach here.
        if (outputPort is null)
            return null;
        
        // Only public instance properties count; GetProperty throws AmbiguousMatchException if
        // several match "Result".
        var resultProperty = outputPort.GetType().GetProperty("Result", BindingFlags.Public | BindingFlags.Instance);
        return resultProperty?.GetValue(outputPort);
    }

    /// <summary>
    /// Gets the result from an output port with type casting.
    /// </summary>
    /// <typeparam name="T">The expected result type.</typeparam>
    /// <param name="outputPort">The output port instance.</param>
    /// <returns>The result cast to the specified type, or default if null.</returns>
    public static T? GetResult<T>(this object outputPort)
    {
        var result = outputPort.GetResult();
        // A missing, null or mismatched Result all yield default; for a value type T that is, say,
        // 0, which cannot be told apart from a real zero result.
        return result is T typedResult ? typedResult : default(T?);
    }
}
