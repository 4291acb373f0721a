namespace WelnoNix.Core.OpenApi.ValueObject.Settings
{
    /// <summary>
    /// Represents Azure AD configuration settings required for authentication and integration.
    /// </summary>
    public class AzureAd
    {
        /// <summary>
        /// Gets or sets the URL of the Azure AD instance.
        /// </summary>
        public string Instance { get; set; }

        /// <summary>
        /// Gets or sets the domain associated with the Azure AD tenant.
        /// </summary>
        public string Domain { get; set; }

        /// <summary>
        /// Gets or sets the tenant ID that identifies the Azure AD organization.
        /// </summary>
        public string TenantId { get; set; }

        /// <summary>
        /// Gets or sets the client ID (also known as application ID) registered in Azure AD.
        /// </summary>
        public string ClientId { get; set; }

        /// <summary>
        /// Gets or sets the path where Azure AD will redirect after successful authentication.
        /// </summary>
        public string CallbackPath { get; set; }

        /// <summary>
        /// Gets or sets the path where Azure AD will redirect after successful sign-out.
        /// </summary>
        public string SignedOutCallbackPath { get; set; }
    }

}
