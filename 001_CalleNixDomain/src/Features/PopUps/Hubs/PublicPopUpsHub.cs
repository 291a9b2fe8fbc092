/*
 * Defines the SignalR hub for user stations, which requires a bearer token in the UserStation
 * role. On connect it reads the machine, user and domain headers and takes the station id from the
 * UserStationId claim. It then registers the connection with IPublicPopUpsClients, and on
 * disconnect it unregisters it.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.SignalR;
using CalleNix.Domain.Commons.Contexts;

namespace CalleNix.Domain.Features.PopUps.Hubs;

[Authorize(AuthenticationSchemes = "Bearer", Roles = "UserStation")]
public class PublicPopUpsHub : Hub
{
    private readonly IPublicPopUpsClients popUpClients;

    public PublicPopUpsHub(IPublicPopUpsClients popUpClients)
    {
        this.popUpClients = popUpClients;
    }

    public override async Task OnConnectedAsync()
    {
        var headers = Context.GetHttpContext()!.Request.Headers;
        // Missing headers leave the connection open but unregistered, whereas a missing claim
        // throws.
        if (!headers.ContainsKey("MachineName") ||
            !headers.ContainsKey("UserName") ||
            !headers.ContainsKey("DomainName"))
            return;

        var machineName = (string)headers["MachineName"]!;
        var userName = (string)headers["UserName"]!;
        var domainName = (string)headers["DomainName"]!;

        var currentUser = Context.GetHttpContext()!.User;
        // Only the first claim of this type is used. Its value becomes both the registry key and
        // the user's address.
        var userStationId = currentUser.Claims.FirstOrDefault(c => c.Type == "UserStationId");
        if (userStationId is null)
        {
            throw new UnauthorizedAccessException("User station ID is missing");
        }

        await Task.Run(() => popUpClients.RegisterVirtualQueuesClient(userName, domainName, machineName, userStationId.Value, Context.ConnectionId));
    }

    public override async Task OnDisconnectedAsync(Exception? exception)
    {
        await Task.Run(() => popUpClients.UnregisterClient(Context.ConnectionId));
    }
}
