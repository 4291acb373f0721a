using WelnoNix.Core.Entities.ValueObjects.Mail.Template.Enums;

namespace WelnoNix.Core.Entities.Interfaces.Mail;

/// <summary>
/// Interfaz para servicios que envían emails
/// </summary>
public interface IMailService
{
    /// <param name="To">Destinatario del email</param>
    /// <param name="Subject">Asunto del email</param>
    /// <param name="Message">Mensaje ha enviar del email</param>
    /// <param name="TypeTemplate">Tipo de plantilla ha utilizar para enviar el email</param>
    /// <param name="ActionLink">Url de la acción para redireccionar ha la pagina de la aplicación web (usado solo en redireccionamiento)</param>
    /// <param name="ActionName">Texto visual para el botón de acción del email adjunto con su Acción Link url (usado solo en redireccionamiento)</param>
    /// <param name="VerificationCode">Código de verificación para la acción dentro de la aplicación web (usado solo en código de verificación)</param>
    /// <param name="UrlLogo">URL pública del logo a mostrar en el encabezado (opcional)</param>
    ValueTask SendAsync(string To,
        string Subject,
        string Message,
        TypeTemplate TypeTemplate = TypeTemplate.NoAction,
        string ActionLink = null!,
        string ActionName = null!,
        string VerificationCode = null!,
        string UrlLogo = null!);
}
