using System.ComponentModel;

namespace WelnoNix.Core.OpenApi.ValueObject.Settings
{
    /// <summary>
    /// GrantType, Scope and ClientId are init-only, so they can change only in an object
    /// initializer; Username and Password stay settable afterwards. The default scope includes
    /// offline_access, which under OAuth2/OpenID Connect requests a refresh token.
    /// </summary>
    public class ProcessToken(string clientId, string username, string password)
    {
        /// <summary>
        /// Identifica el tipo de flujo OAuth2 que se está utilizando.
        /// Para autenticación directa con usuario y contraseña, siempre será "password".
        /// </summary>
        [DisplayName("grant_type")]
        public string GrantType { get; init; } = "password";

        /// <summary>
        /// Define los permisos o accesos solicitados a Azure AD y Microsoft Graph.
        /// </summary>
        [DisplayName("scope")]
        public string Scope { get; init; } = "user.read openid profile offline_access email phone";

        /// <summary>
        /// Identificador de aplicación (Client ID) registrado en Azure AD.
        /// </summary>
        [DisplayName("client_id")]
        public string ClientId { get; init; } = clientId;

        /// <summary>
        /// Nombre de usuario utilizado para autenticación en Azure AD (suele ser el correo electrónico).
        /// </summary>
        [DisplayName("username")]
        public string Username { get; set; } = username;

        /// <summary>
        /// Contraseña del usuario asociado al Username.
        /// </summary>
        [DisplayName("password")]
        public string Password { get; set; } = password;
    }
}
