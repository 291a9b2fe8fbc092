/*
 * Hooks the agent into the Windows releaser services and stops older agent services, and does
 * nothing on other platforms. IntegrateWithReleaser stores the work folder under the agent's HKLM
 * registry key and then restarts three releaser services. StopLegacyServices stops six legacy
 * agent services. Each service is handled on its own Task.Run that is never awaited. Both methods
 * therefore return before any service changes state, and failures show only as Debug log entries.
 */
using System.Runtime.InteropServices;
using CalleNix.Domain.Defaults;
using CalleNix.Domain.ExternalServices.WinRegistry;
using Serilog;

namespace CalleNix.Infra.ExternalServices.Releaser;
public class WinModulesIntegration
{
    private readonly IRegistryHelper registryHelper;

    public WinModulesIntegration(IRegistryHelper registryHelper)
    {
        this.registryHelper = registryHelper;
    }

    public void IntegrateWithReleaser()
    {
        if (!RuntimeInformation.IsOSPlatform(OSPlatform.Windows)) return;

        registryHelper.SetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\JalvaTec\torrelioPrint\Agent", "WorkFolder", ServiceDefaults.WorkFolder);

        // The restarts run concurrently, each with its own 10000 ms budget.
        Task.Run(() => RestartService("torrelioPrint.Releaser", 10000));
        Task.Run(() => RestartService("torrelioPrint.Releaser.NancyService", 10000));
        Task.Run(() => RestartService("torrelioPrint.Releaser.NetReader", 10000));
    }

    public void StopLegacyServices()
    {
        if (!RuntimeInformation.IsOSPlatform(OSPlatform.Windows)) return;

        Task.Run(() => StopService("torrelioPrint.Agent.Guardian", 10000));
        Task.Run(() => StopService("torrelioPrint.Agent.HttpServer", 10000));
        Task.Run(() => StopService("torrelioPrint.Agent.Listener", 10000));
        Task.Run(() => StopService("torrelioPrint.Agent.Sender", 10000));
        Task.Run(() => StopService("torrelioPrint.Agent.Watcher", 10000));
        Task.Run(() => StopService("torrelioPrint.Agent.LiveUpdate", 10000));
    }

    /// <summary>
    /// Any exception, such as a missing service or a wait that outlasts the timeout, is caught and
    /// logged at Debug level.
    /// </summary>
    public static void StopService(string serviceName, int timeoutMilliseconds)
    {
        try
        {
            using var service = new System.ServiceProcess.ServiceController(serviceName);
            var timeout = TimeSpan.FromMilliseconds(timeoutMilliseconds);

            service.Stop();
            service.WaitForStatus(System.ServiceProcess.ServiceControllerStatus.Stopped, timeout);
        }
        catch (Exception)
        {
            Log.Debug("Could not stop {0} service", serviceName);
        }
    }

    /// <summary>
    /// Any exception is caught and logged at Debug level. A timeout during the stop wait throws, so
    /// the start is skipped entirely.
    /// </summary>
    public static void RestartService(string serviceName, int timeoutMilliseconds)
    {
        try
        {
            using var service = new System.ServiceProcess.ServiceController(serviceName);
            Int32 millisec1 = Environment.TickCount;
            var timeout = TimeSpan.FromMilliseconds(timeoutMilliseconds);

            service.Stop();
            service.WaitForStatus(System.ServiceProcess.ServiceControllerStatus.Stopped, timeout);

            // count the rest of the timeout
            Int32 millisec2 = Environment.TickCount;
            // Stop and start share one budget. With 10000 ms and a stop that took 3000 ms, the
            // start wait gets 7000 ms.
            timeout = TimeSpan.FromMilliseconds(timeoutMilliseconds - (millisec2 - millisec1));

            service.Start();
            service.WaitForStatus(System.ServiceProcess.ServiceControllerStatus.Running, timeout);
        }
        catch (Exception)
        {
            Log.Debug("Could not restart {0} service", serviceName);
        }
    }
}
