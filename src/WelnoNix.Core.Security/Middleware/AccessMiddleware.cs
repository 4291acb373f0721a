using WelnoNix.Core.Security.Bases;
using WelnoNix.Core.Security.Services;
using WelnoNix.Core.Entities.Exceptions;
using WelnoNix.Core.Entities.Exceptions.Interfaces;
using WelnoNix.Core.Security.Attributes;
using WelnoNix.Core.Entities.Interfaces.CurrentUser;
using WelnoNix.Core.Security.Funtions;
using WelnoNix.Core.Security.Models;
using WelnoNix.Core.Validators.Failures;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;
using System.Diagnostics.CodeAnalysis;

namespace WelnoNix.Core.Security.Middleware;

#region <Class> AccessMiddleware
/// <summary>
/// Gate for endpoints that carry an AuthorizeAttribute. It requires a SecurityAttribute and asks
/// the security hub whether the user holds that sub access. Denials throw exceptions rather than
/// writing a response.
/// </summary>
[ExcludeFromCodeCoverage]
public class AccessMiddleware(RequestDelegate next, WebApplication app)
{
    #region <Params>
    private readonly RequestDelegate Next = next;
    private readonly ApiSubscription ApiSubscription = app.Services.GetRequiredService<ApiSubscription>();
    /// <summary>
    /// Created once per middleware instance, with the app as the endpoint source.
    /// </summary>
    private readonly AccessByEndpointManagement AccessManagement = new(app, app.Services.GetRequiredService<ApiSubscription>());
    #endregion

    #region <Properties>
    private IEnumerable<AccessInformation> AccessInformations { get; set; }

    public WebApplication App { get; } = app;
    #endregion

    #region <Methods>
    public async Task Invoke(HttpContext HttpContext, IServiceProvider serviceProvider)
    {
        // Hub traffic passes through unchecked. The match is case-insensitive and segment-bound:
        // "/accesshub/negotiate" matches, "/AccessHubX" does not.
        if (HttpContext.Request.Path.StartsWithSegments("/AccessHub", StringComparison.OrdinalIgnoreCase))
        {
            await Next(HttpContext);
            return;
        }            

        //Exite Atributo de Autorización.
        if (HttpContext.GetEndpoint()?.Metadata.GetMetadata<AuthorizeAttribute>() is null)
        {
            // Unmatched routes (no endpoint) and endpoints without an AuthorizeAttribute skip the
            // access check.
            await Next(HttpContext);
            return;
        }

        // The scope comes from the request's provider and is disposed when Invoke returns.
        using var scope = serviceProvider.CreateScope();
        var CurrentUserService = scope.ServiceProvider.GetRequiredService<ICurrentUserService>();

        //Obtener Atributo de Seguridad
        var SecurityEndpointAttribute = HttpContext.GetEndpoint()?.Metadata.GetMetadata<SecurityAttribute>();

        // ThrownSecurityAttributeNull always throws, so past this point the attribute is non-null.
        if (SecurityEndpointAttribute is null)
            ThrownSecurityAttributeNull();

        // Rescans every endpoint data source on each request, keeping only endpoints whose
        // SecurityAttribute.Name equals this one.
        var accessInformations = AccessManagement.GetAccessInformation(null, SecurityEndpointAttribute.Name);
        // A sub access exists only for grouped route endpoints with HTTP method metadata. If
        // several share the Name, the first is used.
        SubAccessInformation SubAccessInformation = accessInformations.SelectMany(c => c.SubAccesses).FirstOrDefault(c => c.Name == SecurityEndpointAttribute.Name);

        if (SubAccessInformation is not null)
        {
            if (!await Funtions.SignalRFuntions.HasAccess(ApiSubscription, SubAccessInformation, CurrentUserService))
                ThrownAccessDenied(SubAccessInformation.Id);
        }
        else
        {
            // With no matching sub access, the request is denied without contacting the hub.
            ThrownAccessDenied();
        }

        // Reached only after the hub granted access.
        await Next(HttpContext);
    }

    /// <summary>
    /// Always throws. The sub access id is appended to the message when given.
    /// </summary>
    internal static void ThrownAccessDenied(string id = null)
    {
        var identificador = id == null ? string.Empty : "Sub Access Id:" + id;
        throw new ForbiddenException("El usuario no tiene acceso al recurso solicitado. " + identificador);
    }

    /// <summary>
    /// Always throws a ValidationException carrying one failure.
    /// </summary>
    internal static void ThrownSecurityAttributeNull()
    {
        List<IFailure> errors =
        [
            new Failure("Access", "Accesos", "El acceso y sub acceso, no se encuentra configurado correctamete, validar el 'SecurityAttribute'."),

        ];
        throw new ValidationException(errors);
    }
    #endregion
}
#endregion
