namespace WelnoNix.Core.OpenApi.ValueObject.Options
{
    
    /// <summary>
    /// Represents configuration settings for customizing the appearance and behavior of API documentation.
    /// </summary>
    public class SwaggerDocOptions
    {
        /// <summary>
        /// The version of the API.
        /// </summary>
        public string Version { get; set; } = string.Empty;

        /// <summary>
        /// The title of the API documentation.
        /// </summary>
        public string Title { get; set; } = string.Empty;

        /// <summary>
        /// A brief description of the API.
        /// </summary>
        public string Description { get; set; } = string.Empty;

        /// <summary>
        /// Determines whether to use the Swagger UI for API documentation.
        /// </summary>
        public bool UseSwaggerUI { get; set; }

        /// <summary>
        /// Contact information for the API, including name, email, and URL.
        /// </summary>
        public ContactDocOptions Contact { get; set; } = new();

        /// <summary>
        /// Configuration settings for the API documentation, including title, route prefix, and route template name.
        /// </summary>
        public ConfigurationDocOptions Configuration { get; set; } = new();
    }
}
