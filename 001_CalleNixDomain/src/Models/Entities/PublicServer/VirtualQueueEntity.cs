/*
 * Maps a virtual queue name to a real queue name and flags orphaned entries.
 */
namespace CalleNix.Domain.Models.Entities.PublicServer;

public class VirtualQueueEntity
{
    public required Guid Id { get; init; }
    public required string RealQueueName { get; set; }
    public required string VirtualQueueName { get; set; }
    public bool Orphaned { get; set; }
}
