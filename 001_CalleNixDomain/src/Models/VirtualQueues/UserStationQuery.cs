/*
 * Immutable station view: id, host name and banned flag, all required.
 */
namespace CalleNix.Domain.Models.VirtualQueues;

public class UserStationQuery
{
    public required Guid Id { get; init; }
    public required string HostName { get; init; }
    public required bool Banned { get; init; }
}
