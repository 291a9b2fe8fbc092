/*
 * Holds one token value for a virtual queue; Id and VirtualQueueId are fixed after creation.
 */
namespace CalleNix.Domain.Models.Entities.PublicServer;

public class VirtualQueueTokenEntity
{
    public required Guid Id { get; init; }
    public VirtualQueueEntity VirtualQueue { get; set; }
    public required Guid VirtualQueueId { get; init; }
    public required string Value { get; set; }
}
