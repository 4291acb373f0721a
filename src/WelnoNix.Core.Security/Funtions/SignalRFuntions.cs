/*
 * Talks to a SignalR hub named AccessHub under the subscription's security API URL.
 * CreateConnections builds the connection and StartAsync opens it, reporting whether it reached
 * Connected. HasAccess and NotifyAccess each open their own connection, invoke one hub method, and
 * dispose the connection when they exit. HasAccess passes the current user's id and roles plus the
 * sub-access id to GetAccessAsync, and returns true only if the connection started and the hub
 * answered true. NotifyAccess sends the whole access list as one JSON string.
 */
using WelnoNix.Core.Security.Bases;
using WelnoNix.Core.Entities.Interfaces.CurrentUser;
using WelnoNix.Core.Security.Models;
using Microsoft.AspNetCore.SignalR.Client;
using Newtonsoft.Json;
using System.Diagnostics.CodeAnalysis;

namespace WelnoNix.Core.Security.Funtions;

[ExcludeFromCodeCoverage]
public static class SignalRFuntions
{
    public static async Task<bool> HasAccess(ApiSubscription ApiSubscription,SubAccessInformation SubAccessInformation, ICurrentUserService CurrentUserService)
    {
        bool HasAccess = false;

        await using HubConnection? Connection = CreateConnections(ApiSubscription);
        if (Connection is not null)
        {
            if (await StartAsync(Connection))
            {
                if (await Connection.InvokeAsync<bool>("GetAccessAsync", CurrentUserService.UserId, CurrentUserService.Roles, SubAccessInformation.Id))
                {
                    HasAccess = true;
                }
            }
        }

        return HasAccess;
    }

    public static async ValueTask NotifyAccess(ApiSubscription ApiSubscription,IEnumerable<AccessInformation> AccessInformation)
    {

        await using var Connection = CreateConnections(ApiSubscription);
        if (Connection is not null)
        {
            if (await StartAsync(Connection))
            {
                await Connection.InvokeAsync("NotifyAccess", JsonConvert.SerializeObject(AccessInformation));
            }
        }

    }

    public static async Task<bool> StartAsync(HubConnection Connection)
    {

        await Connection.StartAsync();
        return Connection.State == HubConnectionState.Connected;
    }

    public static HubConnection CreateConnections(ApiSubscription ApiSubscription)
    {
        // A slash is appended only when it is missing, so a base ending in /sec or /sec/ both
        // resolve to /sec/AccessHub.
        var url = ApiSubscription.UrlApiSecurity.EndsWith('/') ? ApiSubscription.UrlApiSecurity : ApiSubscription.UrlApiSecurity + "/";


        HubConnection connection = new HubConnectionBuilder()
            .WithUrl(url + "AccessHub", options =>
            {
                options.Headers.Add("Accept", "application/json");
            })
            .Build();

        return connection;
    }
}
