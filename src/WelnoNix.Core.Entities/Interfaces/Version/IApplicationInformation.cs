namespace WelnoNix.Core.Entities.Interfaces.Version;

/// <summary>
/// Interfaz para obtener información de la versión de la aplicación
/// </summary>
public interface IApplicationInformation
{
    /// <summary>
    /// The setter is public, so any holder of this interface can change the reported version.
    /// </summary>
    string Version { get; set; }
}
