namespace WelnoNix.Core.BlazorComponents.Helpers;

/// <summary>
/// The format "N" gives 32 hex digits without hyphens, so each id is 35 characters. The prefix
/// makes it start with a letter.
/// </summary>
public static class IdentifierGenerator
{
    /// <summary>
    /// Un identificador de elemento nuevo y único en cada lectura.
    /// </summary>
    public static string GenerateNewId => "id-" + Guid.NewGuid().ToString("N");
}
