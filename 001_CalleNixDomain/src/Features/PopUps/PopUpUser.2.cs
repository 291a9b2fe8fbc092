/*
 * Represents one connected desktop client reached through a SignalR client proxy and carries that
 * client's identity. CallPopUp serializes a popup input to JSON, invokes GetUserAction on the
 * client with a deadline one second past the popup expiration, and turns the reply into a
 * PopUpResult or an exception. KillPopUps, DeleteVirtualQueue and AddQueueToContingencyCache are
 * fire-and-forget sends whose outcome is ignored.
 */
using Microsoft.AspNetCore.SignalR;
using CalleNix.Domain.Commons.Contexts;
using CalleNix.Domain.Commons.Exceptions;
using CalleNix.Domain.Models;
using System.Text.Json;

namespace CalleNix.Domain.Features.PopUps;

public class PopUpUser : IPopUpUser
{
    public ISingleClientProxy Client { get; }
    public string ConnectionId { get; }
    public string UserName { get; }
    public string DomainName { get; }
    public string MachineName { get; }
    public string Address { get; }
    public bool Legacy => false;

    public PopUpUser(string connectionId, string userName, string domainName, string machineName, string address, ISingleClientProxy client = null)
    {
        ConnectionId = connectionId;
        UserName = userName;
        DomainName = domainName;
        MachineName = machineName;
        Address = address;
        Client = client;
    }

    /// <summary>
    /// Copies the identity fields from other and binds them to the given client proxy.
    /// </summary>
    public PopUpUser(PopUpUser other, ISingleClientProxy client)
    {
        ConnectionId = other.ConnectionId;
        UserName = other.UserName;
        DomainName = other.DomainName;
        MachineName = other.MachineName;
        Address = other.Address;
        Client = client;
    }

    /// <summary>
    /// Sends input to the desktop client and waits for its reply. Empty replies and any action
    /// other than Ok or Retain become UserCanceledException.
    /// </summary>
    public async Task<PopUpResult> CallPopUp<T>(T input, TimeSpan popUpExpiration, bool sensitiveData, CancellationToken cToken)
    {
        using var popupcToken = new CancellationTokenSource();

        // The popup token is cancelled either by the caller's token, through this registration, or
        // by the timeout set below.
        var cTokenReg = cToken.Register(() => popupcToken.Cancel());

        try
        {
            // For example, a 60-second expiration gives a deadline of 61 seconds before the
            // invocation is cancelled.
            popupcToken.CancelAfter(GetMaximumWaitTime(popUpExpiration));

            var options = new JsonSerializerOptions { WriteIndented = true };
            var serializedInput = JsonSerializer.Serialize(input, options);

            JobContext.Logger.Debug("Requesting PopUp for user: {0}\\{1}, address: {2}\nInput: {3}", DomainName, UserName, Address, serializedInput);
            var userActionJson = await Client.InvokeAsync<string>("GetUserAction", serializedInput, popupcToken.Token);

            // A blank reply counts as a user cancel.
            if (string.IsNullOrWhiteSpace(userActionJson))
                throw new UserCanceledException("Job canceled. User action: " + (userActionJson ?? string.Empty));

            // The input is always logged, but with sensitiveData the reply is not.
            if (!sensitiveData)
                JobContext.Logger.Debug("PopUp result: {0}", userActionJson);

            var popupResult = JsonSerializer.Deserialize<PopUpResult>(userActionJson);

            if (popupResult == null)
                throw new JobProcessException("Auth PopUp result is null");

            // Only Ok and Retain pass. Every other action becomes UserCanceledException, which
            // callers such as AlertPopUp use to recognize a cancel.
            if (popupResult.UserAction is not UserAction.Ok and not UserAction.Retain)
                throw new UserCanceledException($"Job canceled. User action: {popupResult.UserAction}");

            return popupResult;
        }
        finally
        {
            // The registration is disposed before the using block disposes the token source, so
            // the caller's token no longer points at it.
            await cTokenReg.DisposeAsync();
        }
    }

    public void KillPopUps()
    {
        // The empty continuation observes the send task, and any failure from it is discarded.
        Client.SendAsync("KillPopUps").ContinueWith(_ =>
        {
        });
    }

    private static TimeSpan GetMaximumWaitTime(TimeSpan baseExpirationTime)
    {
        return baseExpirationTime + TimeSpan.FromSeconds(1);
    }

    public void DeleteVirtualQueue(Guid virtualQueueId)
    {
        Client.SendAsync("DeleteVirtualQueue", virtualQueueId.ToString()).ContinueWith(_ =>
        {
        });
    }

    public void AddQueueToContingencyCache(string printerName, string networkAddress)
    {
        Client.SendAsync("AddQueueToContingencyCache", printerName, networkAddress).ContinueWith(_ =>
        {
        });
    }
}
