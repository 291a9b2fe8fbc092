/*
 * Records whether the user station with StrongName is banned.
 */
namespace CalleNix.Domain.Models.Entities.PublicServer;

public class BannedUserStationEntity
{
    public required Guid StrongName { get; init; }    
    public bool Banned { get; set; }
}
