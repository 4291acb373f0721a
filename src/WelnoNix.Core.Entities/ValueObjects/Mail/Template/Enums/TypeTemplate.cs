namespace WelnoNix.Core.Entities.ValueObjects.Mail.Template.Enums;

/// <summary>
/// Explicit values keep each member's number fixed even if members are reordered. NoAction, not
/// Custom, is the default template in IMailService.SendAsync.
/// </summary>
public enum TypeTemplate
{
    /// <summary>
    /// Recibe como parametros al destinatario del correo, asunto y mensaje hacia el destinatario, retorna un correo customizado
    /// </summary>
    Custom = 0,
    /// <summary>
    /// Recibe como parametros al destinatario del correo, asunto y mensaje hacia el destinatario, retorna un correo sin nigun boton de accion
    /// </summary>
    NoAction = 1,
    /// <summary>
    /// Recibe como parametros al destinatario del correo, asunto,mensaje hacia el destinatario, el actionLink & actionName define al momento de mandar a llamar el metodo del servicio de email, retorna un correo con un recuadro del mensaje hacia el destinatario parte superior, y el boton con el link de la acción en la parte inferior
    /// </summary>
    ActionLink = 2,
    /// <summary>
    /// Recibe como parametros al destinatario del correo, asunto y mensaje hacia el destinatario, el codigo de verificación define al momento de mandar a llamar el metodo del servicio de email, retorna un correo sin nigun boton de accion con el codigo de verificación abajo para que el destinatario pueda usarlo dentro de la aplicación
    /// </summary>
    ActionCode = 3
}
