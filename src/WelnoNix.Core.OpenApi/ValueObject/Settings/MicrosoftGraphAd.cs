namespace WelnoNix.Core.OpenApi.ValueObject.Settings
{
    /// <summary>
    /// Represents the configuration settings required to integrate with Microsoft Graph API for Azure Active Directory (AD).
    /// Used for accessing user, group, and other directory-related information via the Microsoft Graph API.
    /// </summary>
    public class MicrosoftGraphAd
    {
        /// <summary>
        /// Gets or sets the comma-separated list of permissions or permission scopes required to access
        /// specific Microsoft Graph API resources, such as "user.read" or "directory.read.all".
        /// </summary>
        public string Scopes { get; set; }

        /// <summary>
        /// Gets or sets the base URL of the Microsoft Graph API. The default is typically "https://graph.microsoft.com/v1.0/".
        /// </summary>
        public string BaseUrl { get; set; }
    }
}
