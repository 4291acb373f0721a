/*
 * Obtains an app-only access token from the Microsoft identity platform v2.0 token endpoint with
 * the client-credentials grant, using the fixed Exchange Online default scope. The constructor
 * builds the tenant-specific URL once, and each GetAccessTokenAsync call posts a fresh form
 * request and returns the access_token field of the JSON reply.
 */
using WelnoNix.Core.Entities.AzureId.Interface;
using WelnoNix.Core.Entities.AzureId.Options;
using Newtonsoft.Json.Linq;
using System.Diagnostics.CodeAnalysis;

namespace WelnoNix.Core.Entities.AzureId.Service;

[ExcludeFromCodeCoverage]
public class OAuth2Service : IOAuth2Service
{
    private readonly string Scope;
    private readonly string TokenEndpoint;
    private readonly AzureOptions AzureOptions;

    public OAuth2Service(AzureOptions azureOptions)
    {
        AzureOptions = azureOptions;
        Scope = "https://outlook.office365.com/.default";
        // TenantId is read only here, while ClientId and ClientSecret are read from the options on
        // every call.
        TokenEndpoint = $"https://login.microsoftonline.com/{azureOptions.TenantId}/oauth2/v2.0/token";
    }

    public async Task<string> GetAccessTokenAsync()
    {
        using var Client = new HttpClient();
        
        var content = new FormUrlEncodedContent(
        [
            new KeyValuePair<string, string>("client_id", AzureOptions.ClientId),
            new KeyValuePair<string, string>("client_secret", AzureOptions.ClientSecret),
            new KeyValuePair<string, string>("scope", Scope),
            new KeyValuePair<string, string>("grant_type", "client_credentials")
        ]);

        var response = await Client.PostAsync(TokenEndpoint, content);
        // A non-success status throws HttpRequestException before the body is parsed.
        response.EnsureSuccessStatusCode();
        var json = JObject.Parse(await response.Content.ReadAsStringAsync());
        // If the reply has no access_token field, the indexer yields null and ToString throws.
        return json["access_token"].ToString();
    }
}
