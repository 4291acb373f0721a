/*
 * Plain settings holder for audience, issuer and private and public signing key strings.
 */
namespace WelnoNix.Core.OpenApi.ValueObject.Options
{
    public class JwtTokenParameters
    {
        public string Audience { get; set; }
        public string Issuer { get; set; }
        public string PrivateSigningKey { get; set; }
        public string PublicSigningKey { get; set; }
    }
}
