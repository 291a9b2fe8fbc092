/*
 * Asks for a virtual queue's token by required id; both create-new flags default to false.
 */
using System.ComponentModel.DataAnnotations;

namespace CalleNix.Domain.Models.VirtualQueues;

public class VirtualQueuesTokenInput
{
    public required Guid VirtualQueueId { get; init; }
    public bool CreateNewIfExpired { get; init; } = false;
    public bool CreateNewIfDeleted { get; init; } = false;
}
