/*
 * A server address paired with its platform name, both required.
 */
namespace CalleNix.Domain.Models;

public class RemoteServer
{
    public required Uri Address { get; set; }
    public required string PlatformName { get; set; }
}
