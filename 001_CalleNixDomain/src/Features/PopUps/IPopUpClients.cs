using Microsoft.AspNetCore.SignalR;

namespace CalleNix.Domain.Features.PopUps;

/// <summary>
/// Tracks the SignalR connections that can receive pop-ups. Clients are added and removed by
/// connection id but looked up by user name together with IPv4 address. GetUser returns the
/// interface, while GetLocalUsers returns concrete PopUpUser items.
/// </summary>
public interface IPopUpClients
{
    /// <summary>
    /// Register a new user that will be able to receive pop ups.
    /// </summary>
    /// <param name="userName">Username.</param>
    /// <param name="domainName">Domain name.</param>
    /// <param name="machineName">Device name.</param>
    /// <param name="address">IPV4 address.</param>
    /// <param name="connectionId">Connection on the SignalR connection manager.</param>
    /// <param name="client">Client object from SignalR.</param>
    void RegisterClient(string userName, string domainName, string machineName,
        string address, string connectionId, ISingleClientProxy client);

    /// <summary>
    /// Unregisters a client that is leaving.
    /// </summary>
    /// <param name="connectionId">Connection ID that is leaving.</param>
    void UnregisterClient(string connectionId);

    /// <summary>
    /// Get back the connected client information based on the params present.
    /// </summary>
    /// <param name="userName">Username.</param>
    /// <param name="address">IPV4 address.</param>
    IPopUpUser GetUser(string userName, string address);

    /// <summary>
    /// Lists all clients that are not pop-up disabled.
    /// </summary>
    List<PopUpUser> GetLocalUsers();
}
