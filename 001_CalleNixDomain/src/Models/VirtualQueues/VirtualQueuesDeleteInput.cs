/*
 * Carries only the required id of the virtual queue to delete.
 */
namespace CalleNix.Domain.Models.VirtualQueues;

public class VirtualQueuesDeleteInput
{
    public required Guid VirtualQueueId { get; init; }
}
