using System.Diagnostics.CodeAnalysis;

namespace WelnoNix.Core.Entities.KeyVaults.Models;

/// <summary>
/// Groups the vault name, its secret entries, and the tenant and client credentials.
/// </summary>
[ExcludeFromCodeCoverage]
public class Secrets
{
    public string KeyVault { get; set; }

    public SecretInfo[] SecretInfo { get; set; }

    public string TenantId { get; set; }

    public string ClientId { get; set; }

    public string ClientSecret { get; set; }

    public string EnvironmentName { get; set; }
}
