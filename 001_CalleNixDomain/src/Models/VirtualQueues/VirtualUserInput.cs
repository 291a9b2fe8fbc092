/*
 * Two station inputs: a ban toggle keyed by station id that defaults to false, and a deletion
 * keyed by station and virtual queue ids.
 */
namespace CalleNix.Domain.Models.VirtualQueues;

public class UserStationBanInput
{
    public required Guid UserStationId { get; init; }
    public bool Ban { get; init; } = false;
}

public class UserStationDeleteInput
{
    public required Guid UserStationId { get; init; }
    public required Guid VirtualQueueId { get; init; }
}
