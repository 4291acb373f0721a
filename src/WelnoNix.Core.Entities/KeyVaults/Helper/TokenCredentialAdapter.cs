using Azure.Core;
using System.Diagnostics.CodeAnalysis;
namespace WelnoNix.Core.Entities.KeyVaults.Helper;
[ExcludeFromCodeCoverage]
public class TokenCredentialAdapter : TokenCredential
{
    private readonly string Token;

    public TokenCredentialAdapter(string token)
    {
        // A null token fails here rather than at the first token request.
        Token = token ?? throw new ArgumentNullException(nameof(token));
    }

    public override AccessToken GetToken(TokenRequestContext requestContext, CancellationToken cancellationToken)
    {
        // Expiry is always one hour from this call, whatever the token's real lifetime.
        // requestContext is ignored.
        return new AccessToken(Token, DateTimeOffset.Now.AddHours(1)); // Token hết hạn sau 1 giờ
    }

    public override async ValueTask<AccessToken> GetTokenAsync(TokenRequestContext requestContext, CancellationToken cancellationToken)
    {
        // Forces the method to complete asynchronously.
        await Task.Yield(); // Đảm bảo không chặn thread
        return GetToken(requestContext, cancellationToken);
    }
}
