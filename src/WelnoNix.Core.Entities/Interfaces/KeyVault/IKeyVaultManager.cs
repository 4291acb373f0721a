namespace WelnoNix.Core.Entities.Interfaces.KeyVault
{
    /// <summary>
    /// Servicio para obtener secretos de Azure Key Vault.
    /// La autenticación está encapsulada en la implementación.
    /// </summary>
    public interface IKeyVaultManager
    {
        /// <summary>
        /// Obtiene un secreto del Key Vault.
        /// </summary>
        /// <param name="keyVaultName">Nombre del Key Vault</param>
        /// <param name="SecretName">Nombre del secreto requerido</param>
        /// <param name="Version">Versión del secreto (null para la última versión)</param>
        /// <param name="tenantId">ID del tenant de Azure AD (opcional - C#)</param>
        /// <param name="clientId">ID del cliente de la aplicación (opcional - C#)</param>
        /// <param name="clientSecret">Secreto del cliente de la aplicación (opcional - C#)</param>
        /// <returns>Valor del secreto</returns>
        Task<string> GetSecretAsync(string keyVaultName,
            string SecretName,
            string? Version = null,
            string? tenantId = null,
            string? clientId = null,
            string? clientSecret = null);
    }
}
