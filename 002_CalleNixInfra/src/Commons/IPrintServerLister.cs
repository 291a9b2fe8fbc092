/*
 * Declares listing RemoteServer entries, with an onFound callback and cancellation.
 */
using CalleNix.Domain.Models;

namespace CalleNix.Infra.Commons;

public interface IPrintServerLister
{
    public List<RemoteServer> GetPrinterServerList(Action<RemoteServer> onFound, CancellationToken cToken);
}
