/*
 * Describes one connected pop-up client through its SignalR single-client proxy and identity
 * strings. It offers synchronous actions and one async generic CallPopUp, which takes an
 * expiration time and a sensitive-data flag.
 */
using Microsoft.AspNetCore.SignalR;
using CalleNix.Domain.Features.PopUps.Hubs;
using CalleNix.Domain.Models;

namespace CalleNix.Domain.Features.PopUps;

public interface IPopUpUser
{
    ISingleClientProxy Client { get; }

    string ConnectionId { get; }
    string UserName { get; }
    string DomainName { get; }
    string MachineName { get; }
    string Address { get; }
    bool Legacy { get; }

    void KillPopUps();

    Task<PopUpResult> CallPopUp<T>(T input, TimeSpan popUpExpiration, bool sensitiveData, CancellationToken cToken);
    void DeleteVirtualQueue(Guid virtualQueueId);

    void AddQueueToContingencyCache(string printerName, string networkAddress);
}
