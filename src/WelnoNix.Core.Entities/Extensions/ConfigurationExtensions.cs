using System.Diagnostics.CodeAnalysis;

namespace WelnoNix.Core.Entities.Extensions;
[ExcludeFromCodeCoverage]
public static class ConfigurationExtensions
{
    /// <summary>
    /// Each key=value part treats its value as an environment variable name, e.g. Server=DB_HOST
    /// becomes Server=localhost when DB_HOST is localhost.
    /// </summary>
    public static string Value(this string ConnectionString)
    {
        var parts = ConnectionString.Split(';');
        var replacedParts = new List<string>();

        foreach (var part in parts)
        {
            var keyValue = part.Split('=');

            if (keyValue.Length == 2)
            {
                var key = keyValue[0].Trim();
                string valueEnvironmentKeyName = keyValue[1].Trim().Trim();
                string? valueEnvironmentValue = Environment.GetEnvironmentVariable(valueEnvironmentKeyName)?.Trim();
                // An unset or blank variable drops the whole part.
                if (!string.IsNullOrEmpty(valueEnvironmentValue))
                {
                    replacedParts.Add($"{key}={valueEnvironmentValue}");
                }
            }
            else
            {
                // Parts without exactly one '=' pass through unchanged.
                replacedParts.Add(part);
            }
        }
        return string.Join(";", replacedParts);

    }
}
