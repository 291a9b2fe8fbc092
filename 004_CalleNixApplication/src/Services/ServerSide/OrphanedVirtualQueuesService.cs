/*
 * Compares the target print queue of each stored virtual queue against the current list of printer
 * names and sets the queue's orphaned flag to match. HandleOrphanedQueues resolves the
 * virtual-queue service from a fresh DI scope, which is disposed when the method ends. It routes
 * each queue to one of two handlers, and each handler writes only when the stored flag differs
 * from the new state, so repeated calls with the same printer list cause no further writes.
 */
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Options;
using CalleNix.Domain.Commons.Services;
using CalleNix.Domain.Models.Entities.PublicServer;
using CalleNix.Domain.Models.Settings;
using Serilog;

namespace CalleNix.Application.Services.ServerSide;

public class OrphanedVirtualQueuesService : IOrphanedVirtualQueuesService
{
    public OrphanedVirtualQueuesService(
        IServiceScopeFactory serviceScopeFactory,
        IOptionsMonitor<AgentSettings> settings
    )
    {
        this.serviceScopeFactory = serviceScopeFactory;
        this.settings = settings;
    }

    public async Task HandleOrphanedQueues(List<string> allPrinterNames, CancellationToken cToken)
    {
        // Nothing runs while no PublicAddress is configured, and the call returns without touching
        // any queue.
        if (settings.CurrentValue.PublicAddress == null)
            return;

        try
        {
            Log.Debug("Updating status of orphaned status of virtual queues");

            using var scope = serviceScopeFactory.CreateScope();

            var virtualQueuesService = scope.ServiceProvider.GetRequiredService<IVirtualQueuesService>();

            var virtualQueues = await virtualQueuesService.GetAll(cToken);

            // Matching uses exact, case-sensitive string equality. For example, with printers "A"
            // and "B", a queue whose RealQueueName is "C" and whose Orphaned flag is false gets
            // SetOrphanedStatus, while a queue pointing to "A" with Orphaned true gets
            // RemoveOrphanedStatus.
            foreach (var virtualQueue in virtualQueues)
                if (!allPrinterNames.Any(p => p == virtualQueue.RealQueueName))
                    await HandleOrphanedVirtualQueue(virtualQueue, virtualQueuesService, cToken);
                else
                    await HandleNormalVirtualQueue(virtualQueue, virtualQueuesService, cToken);
        }
        catch (Exception e)
        {
            // An exception stops the loop, so later queues keep their old flag until the next
            // call. The exception is logged and not rethrown.
            Log.Error(e, "Error updating orphaned status of virtual queues");
        }
    }

    private async Task HandleOrphanedVirtualQueue(
        VirtualQueueEntity virtualQueue,
        IVirtualQueuesService virtualQueuesService,
        CancellationToken cToken
    )
    {
        Log.Debug(
            "{0} is orphaned. It is pointing to the non existent print queue: {1}",
            virtualQueue.VirtualQueueName,
            virtualQueue.RealQueueName
        );

        if (!virtualQueue.Orphaned)
            await virtualQueuesService.SetOrphanedStatus(virtualQueue.Id, cToken);
    }

    private async Task HandleNormalVirtualQueue(
        VirtualQueueEntity virtualQueue,
        IVirtualQueuesService virtualQueuesService,
        CancellationToken cToken
    )
    {
        Log.Debug(
            "{0} is not orphaned. It is pointing to the real print queue: {1}",
            virtualQueue.VirtualQueueName,
            virtualQueue.RealQueueName
        );

        if (virtualQueue.Orphaned)
            await virtualQueuesService.RemoveOrphanedStatus(virtualQueue.Id, cToken);
    }

    private readonly IServiceScopeFactory serviceScopeFactory;
    private readonly IOptionsMonitor<AgentSettings> settings;
}
