/*
 * A SignalR hub that lets popup agents connect and register. On connect it tells the caller to
 * register. The client's RegisterClient call then records it with its connection id, and on
 * disconnect that connection id is removed from the registry.
 */
namespace CalleNix.Domain.Features.PopUps
{
    using Microsoft.AspNetCore.SignalR;

    public class PopUpsHub(IPopUpClients popUpClients) : Hub
    {
        private readonly IPopUpClients popUpClients = popUpClients;

        public override Task OnConnectedAsync()
        {
            _ = Clients.Caller.SendAsync("Register");
            return Task.CompletedTask;
        }

        public override async Task OnDisconnectedAsync(Exception? exception)
        {
            // The registry work runs through Task.Run so that its locking happens off the hub's
            // calling context.
            await Task.Run(() => popUpClients.UnregisterClient(Context.ConnectionId));
        }

        public async Task RegisterClient(string userName, string domainName, string machineName, string address)
        {
            ISingleClientProxy client = Clients.Client(Context.ConnectionId);

            await Task.Run(() => popUpClients.RegisterClient(userName, domainName, machineName, address, Context.ConnectionId, client));
        }
    }
}
