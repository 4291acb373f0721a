// Stand-in for the company's security API: the hub that AccessMiddleware and NotifyAccess call.
using Microsoft.AspNetCore.SignalR;

namespace WelnoNix.Core.Stubs.SecurityApi;

public class AccessHub(AccessCatalogue catalogue, ILogger<AccessHub> logger) : Hub
{
    public void NotifyAccess(string json)
    {
        catalogue.Keep(json);
        logger.LogInformation("Catálogo de accesos recibido");
    }

    public bool GetAccessAsync(string userId, string[] roles, string subAccessId)
    {
        var granted = catalogue.IsGranted(roles, subAccessId);
        logger.LogInformation("Acceso {SubAccessId} para {UserId}: {Granted}", subAccessId, userId, granted);
        return granted;
    }
}
