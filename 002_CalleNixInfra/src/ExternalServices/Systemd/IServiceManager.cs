/*
 * Declares starting and stopping a service given its name.
 */
namespace CalleNix.Infra.ExternalServices.Systemd;

public interface IServiceManager
{
    void StartService(string serviceName);
    void StopService(string serviceName);
}
