using System.Diagnostics.CodeAnalysis;

namespace WelnoNix.Core.Entities.KeyVaults.Models;

/// <summary>
/// One secret entry in Secrets.SecretInfo, identified by Name and Version.
/// </summary>
[ExcludeFromCodeCoverage]
public class SecretInfo
{
    public string Name { get; set; }
    public string Version { get; set; }
}
