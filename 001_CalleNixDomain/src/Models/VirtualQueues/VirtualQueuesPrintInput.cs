/*
 * Describes a print submission: user, host, domain, driver, job title, OS, agent version, duplex
 * and copies, all required and init-only. UserStationId, VirtualQueueId and MacAddress stay
 * settable after construction, and the two ids default to Guid.Empty.
 */
namespace CalleNix.Domain.Models.VirtualQueues;

public class VirtualQueuesPrintInput
{
    public required string UserName { get; init; }
    public required string HostName { get; init; }
    public required string DomainName { get; init; }
    public required string DriverName { get; init; }
    public required string JobTitle { get; init; }
    public required string OperationalSystem { get; init; }
    public required string AgentVersion { get; init; }

    public Guid UserStationId { get; set; }
    public Guid VirtualQueueId { get; set; }
    public required bool Duplex { get; init; }
    public required int Copies { get; init; }

    public string MacAddress { get; set; } = string.Empty;
}
