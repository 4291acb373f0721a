/*
 * Contract for asynchronously obtaining an OAuth2 access token as a string.
 */
namespace WelnoNix.Core.Entities.AzureId.Interface;

public interface IOAuth2Service
{
    Task<string> GetAccessTokenAsync();
}
