/*
 * Pairs a required virtual queue id with a required real queue name.
 */
namespace CalleNix.Domain.Models.VirtualQueues;

public class VirtualQueuesUpdateInput
{
    public required Guid VirtualQueueId { get; init; }
    public required string RealQueueName { get; init; }
}
