namespace WelnoNix.Core.OpenApi.ValueObject.Settings
{
    /// <summary>
    /// Represents the configuration for Cross-Origin Resource Sharing (CORS), specifying allowed methods, origins, and hosts.
    /// </summary>
    public class CorsSettings
    {
        /// <summary>
        /// The collection of allowed HTTP methods (e.g., "GET", "POST") for cross-origin requests.
        /// </summary>
        public List<string> AllowedMethods { get; set; } = [];

        /// <summary>
        /// The collection of origins (e.g., "https://example.com") allowed to access the resource.
        /// </summary>
        public List<string> AllowedOrigins { get; set; } = [];

        /// <summary>
        /// Restricts access to the specified hosts or subdomains. Defaults to all hosts ("*").
        /// </summary>
        public string AllowedHosts { get; set; } = "*";
    }
}
