/*
 * Starts and stops named services with a default 30000 millisecond timeout, restarts the agent and
 * starts the CUPS monitor.
 */
namespace CalleNix.Infra.ExternalServices.Systemd;

public interface IServiceManager
{
    void StartService(string serviceName, int timeoutMilliseconds = 30000);
    void StopService(string serviceName, int timeoutMilliseconds = 30000);
    void RestartAgent();
    void StartCupsMonitor();
}
