/*
 * Declares a registry of clients that registers and unregisters by connection id and looks users
 * up by user name and address.
 */
namespace CalleNix.Domain.Features.PopUps.Hubs;

public interface IPopUpClients
{
    void RegisterClient(string userName, string domainName, string machineName, string address, string connectionId);

    IPopUpUser? GetUser(string userName, string address);

    List<PopUpUser> GetLocalUsers();

    void UnregisterClient(string connectionId);
}
