using System.Reflection;

namespace WelnoNix.Core.Entities.Extensions;

/// <summary>
/// A blank CultureName, TimeZoneId or ApplicationVersion skips that setup step entirely.
/// </summary>
public class CoreEntitiesOptions
{
    public Assembly[] EventHandlerAssemblies { get; set; }
    public string CultureName { get; set; } = "es-CO";
    public string TimeZoneId { get; set; } = "America/Bogota";
    public string ApplicationVersion { get; set; } = "1.0.0.0";
}
