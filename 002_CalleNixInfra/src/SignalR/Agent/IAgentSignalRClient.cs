/*
 * A disposable agent client that deletes a virtual queue or adds a queue to the contingency cache.
 */
namespace CalleNix.Infra.SignalR.Agent;

public interface IAgentSignalRClient : IDisposable
{
    Task DeleteVirtualQueue(string virtualQueueIdStr);
    Task AddQueueToContingencyCache(string printerName, string networkAddress);
}
