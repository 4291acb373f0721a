using WelnoNix.Core.Security.Attributes;
using System.Diagnostics.CodeAnalysis;

namespace WelnoNix.Core.Security.Models;

#region <Class> ApiSubscription
/// <summary>
/// Informacion de Subcripcion de la API
/// </summary>
[ExcludeFromCodeCoverage]
public class ApiSubscription
{
    /// <summary>
    /// Url de Security Api
    /// </summary>
    public string UrlApiSecurity { get; set; }
}

#endregion
