namespace WelnoNix.Core.OpenApi.ValueObject.Settings
{
    /// <summary>
    /// Represents the configuration settings for JSON Web Token (JWT) authentication.
    /// </summary>
    public class JwtSetting
    {
        /// <summary>
        /// The secret key used to sign and validate JWT tokens. This should be kept confidential.
        /// </summary>
        public string SecretKey { get; set; }

        /// <summary>
        /// The issuer of the JWT token, identifying the service or authority that generated it.
        /// </summary>
        public string ValidIssuer { get; set; }

        /// <summary>
        /// The audience for which the JWT token is valid, identifying the intended recipient(s) of the token.
        /// </summary>
        public string ValidAudience { get; set; }

        /// <summary>
        /// The expiration time of the JWT token, specified in seconds.
        /// </summary>
        public int Expiration { get; set; }


        /// <summary>
        /// The maximum allowable inactivity duration (in minutes) before a JWT token is considered invalid.
        /// </summary>
        public int MaxInactive { get; set; }
    }
}
