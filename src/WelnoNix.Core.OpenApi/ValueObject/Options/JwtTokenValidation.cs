/*
 * Plain settings holder for token validation: secret key, expiry minutes, audience, issuer, and
 * save-token and lifetime flags.
 */
namespace WelnoNix.Core.OpenApi.ValueObject.Options
{
    public class JwtTokenValidation
    {
        public string SecretKey { get; set; }
        public int ExpiresMinutes { get; set; }
        public bool SaveToken { get; set; }
        public string ValidAudience { get; set; }
        public string ValidIssuer { get; set; }
        public bool ValidateLifetime { get; set; }
    }
}
