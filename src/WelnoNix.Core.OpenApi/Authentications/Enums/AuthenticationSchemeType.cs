namespace WelnoNix.Core.OpenApi.Authentications.Enums;

/// <summary>
/// Esquemas de autenticación que se documentan en Swagger y OpenAPI.
/// </summary>
public enum AuthenticationSchemeType
{
    /// <summary>
    /// Each member needs a case in BuildSecurityScheme, which throws for any other value.
    /// </summary>
    Bearer,
    ApiKey,
    Basic
}
