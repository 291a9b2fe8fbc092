/*
 * Station registration data; StrongName defaults to Guid.Empty and the strings to empty.
 */
namespace CalleNix.Domain.Models.VirtualQueues;

public class RegisterUserStationInput
{
    public Guid StrongName { get; set; } = Guid.Empty;
    public string HostName { get; set; } = string.Empty;
    public string StationIpAddress { get; set; } = string.Empty;
}
