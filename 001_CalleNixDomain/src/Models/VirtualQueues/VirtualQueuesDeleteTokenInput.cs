/*
 * Carries only the required virtual queue id for a token deletion.
 */
namespace CalleNix.Domain.Models.VirtualQueues;

public class VirtualQueuesDeleteTokenInput
{
    public required Guid VirtualQueueId { get; init; }
}
