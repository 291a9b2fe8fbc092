/*
 * Describes one user station: its host name, IP and MAC addresses, operating system and agent
 * version. All of these are required, and LastNpl starts at DateTime.MinValue.
 */
namespace CalleNix.Domain.Models.Entities.PublicServer;

public class UserStationEntity
{   
    public required Guid Id { get; set; }
    public required string HostName { get; set; }
    public required string IpAddress { get; set; }
    public required string MacAddress { get; set; }
    public required string OperationalSystem { get; set; }    
    public required string AgentVersion { get; set; }    
    public DateTime LastNpl { get; set; } = DateTime.MinValue;
}
