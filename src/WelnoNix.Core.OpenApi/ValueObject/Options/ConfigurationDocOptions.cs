namespace WelnoNix.Core.OpenApi.ValueObject.Options
{
    /// <summary>
    /// Configuration settings for documenting API-specific documentation options.
    /// </summary>
    public class ConfigurationDocOptions
    {
        /// <summary>
        /// The title of the API documentation document.
        /// </summary>
        public string DocumentTitle { get; set; }

        /// <summary>
        /// The HTTP route prefix for accessing API documentation endpoints.
        /// </summary>
        public string RoutePrefix { get; set; }

        /// <summary>
        /// The template name for generating dynamic routes in API documentation.
        /// </summary>
        public string RouteTemplateName { get; set; }

        /// <summary>
        /// The virtual path for accessing API documentation resources.
        /// </summary>
        public string VirtualPath { get; set; }

        /// <summary>
        /// The relative path for accessing API documentation resources.
        /// </summary>
        public string RelativePath { get; set; }
    }

    /// <summary>
    /// Represents contact information for API documentation.
    /// </summary>
    public class ContactDocOptions
    {
        /// <summary>
        /// The name of the contact person or organization responsible for the API documentation.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// The email address of the contact person or organization responsible for the API documentation.
        /// </summary>
        public string Email { get; set; }

        /// <summary>
        /// The website URL of the API, typically serving as a central hub for API documentation and resources.
        /// </summary>
        public Uri Url { get; set; }
    }
}
