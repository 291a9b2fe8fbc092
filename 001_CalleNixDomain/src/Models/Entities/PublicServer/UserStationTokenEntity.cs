/*
 * Joins one user station to one virtual queue under a token, holding each navigation object next
 * to its foreign-key id.
 */
namespace CalleNix.Domain.Models.Entities.PublicServer;

public class UserStationTokenEntity
{
    public Guid Id { get; set; }
    public VirtualQueueEntity VirtualQueue { get; set; }
    public Guid VirtualQueueId { get; init; }
    public UserStationEntity UserStation { get; set; }
    public Guid UserStationId { get; init; }
    public required string Token { get; init; }
}
