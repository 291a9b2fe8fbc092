/*
 * Links a named mapping to a print queue, token, server address and virtual queue; every member is
 * required and fixed once initialized.
 */
namespace CalleNix.Domain.Models.Entities.PublicServer;

public class MappedQueueEntity
{
    public required string Name { get; init; }
    public required string PrintQueue { get; init; }
    public required string Token { get; init; }
    public required string ServerAddress { get; init; }
    public required bool QueueCreatedByAgent { get; init; }
    public required Guid VirtualQueueId { get; init; }
}
