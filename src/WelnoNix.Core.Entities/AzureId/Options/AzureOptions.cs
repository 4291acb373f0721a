/*
 * Client credentials for an Azure app registration: client ID, tenant and secret.
 */
using System.Diagnostics.CodeAnalysis;

namespace WelnoNix.Core.Entities.AzureId.Options;

[ExcludeFromCodeCoverage]
public class AzureOptions
{
    public string ClientId { get; set; }
    public string TenantId { get; set; }
    public string ClientSecret { get; set; }
}
