/*
 * Pairs a real queue name with a virtual queue name; both required.
 */
namespace CalleNix.Domain.Models.VirtualQueues;

public class VirtualQueuesCreateInput
{
    public required string RealQueueName { get; init; }
    public required string VirtualQueueName { get; init; }
}
