using System.Diagnostics;
using System.ServiceProcess;
using Microsoft.Extensions.Hosting;
using CalleNix.Domain.Defaults;
using CalleNix.Infra.ExternalServices.Systemd;
using Serilog;

namespace CalleNix.Infra.ExternalServices.WinServices;

/// <summary>
/// Drives Windows services through the service control manager. Failures are logged, not thrown,
/// except in RestartSpoolerService, whose caller retries.
/// </summary>
public class WinServiceManager : IServiceManager
{
    private const string SpoolerService = "Spooler";
    private const int SpoolerTimeoutMilliseconds = 30000;
    private const int PollMilliseconds = 500;
    private const int RetryPauseMilliseconds = 5000;

    private readonly IHostApplicationLifetime lifetime;

    public WinServiceManager(IHostApplicationLifetime lifetime)
    {
        this.lifetime = lifetime;
    }

    public void StartService(string serviceName, int timeoutMilliseconds)
    {
        try
        {
            using var service = new ServiceController(serviceName);
            if (service.Status != ServiceControllerStatus.Running && service.Status != ServiceControllerStatus.StartPending)
            {
                service.Start();
            }
            service.WaitForStatus(ServiceControllerStatus.Running, TimeSpan.FromMilliseconds(timeoutMilliseconds));
        }
        catch (Exception e)
        {
            Log.Error(e, "Could not start {0} service", serviceName);
        }
    }

    public void StopService(string serviceName, int timeoutMilliseconds)
    {
        try
        {
            using var service = new ServiceController(serviceName);
            if (service.Status != ServiceControllerStatus.Stopped && service.Status != ServiceControllerStatus.StopPending)
            {
                service.Stop();
            }
            service.WaitForStatus(ServiceControllerStatus.Stopped, TimeSpan.FromMilliseconds(timeoutMilliseconds));
        }
        catch (Exception e)
        {
            Log.Error(e, "Could not stop {0} service", serviceName);
        }
    }

    /// <summary>
    /// A service cannot stop and start itself, so a detached command does it: it outlives this
    /// process, waits for the stop, then starts the service again.
    /// </summary>
    public void RestartAgent()
    {
        try
        {
            Log.Information("Restarting the agent");
            var startInfo = new ProcessStartInfo
            {
                FileName = Path.Combine(Environment.SystemDirectory, "cmd.exe"),
                Arguments = $"/c net stop \"{ServiceDefaults.WinServiceName}\" & net start \"{ServiceDefaults.WinServiceName}\"",
                UseShellExecute = false,
                CreateNoWindow = true,
            };
            Process.Start(startInfo)?.Dispose();
        }
        catch (Exception e)
        {
            Log.Error(e, "Could not restart the agent");
        }
    }

    /// <summary>
    /// There is no CUPS monitor on Windows.
    /// </summary>
    public void StartCupsMonitor()
    {
    }

    /// <summary>
    /// Stops the spooler when it still runs (a hung spooler reports Running), then starts it. Throws
    /// when the spooler does not reach a state in time; the pause before rethrowing keeps a retry
    /// loop from spinning.
    /// </summary>
    public async Task RestartSpoolerService(CancellationToken cToken)
    {
        using var linkedSource = CancellationTokenSource.CreateLinkedTokenSource(cToken, lifetime.ApplicationStopping);
        CancellationToken token = linkedSource.Token;

        using var spooler = new ServiceController(SpoolerService);
        try
        {
            if (spooler.Status != ServiceControllerStatus.Stopped)
            {
                if (spooler.Status != ServiceControllerStatus.StopPending)
                {
                    spooler.Stop();
                }
                await WaitForStatus(spooler, ServiceControllerStatus.Stopped, token);
            }

            spooler.Start();
            await WaitForStatus(spooler, ServiceControllerStatus.Running, token);
            Log.Information("Windows Spooler has been restarted");
        }
        catch (Exception e) when (e is not OperationCanceledException)
        {
            await Task.Delay(RetryPauseMilliseconds, token);
            throw;
        }
    }

    /// <summary>
    /// Polls instead of ServiceController.WaitForStatus so that cancellation ends the wait.
    /// </summary>
    private static async Task WaitForStatus(ServiceController service, ServiceControllerStatus status, CancellationToken cToken)
    {
        long deadline = Environment.TickCount64 + SpoolerTimeoutMilliseconds;
        service.Refresh();
        while (service.Status != status)
        {
            if (Environment.TickCount64 > deadline)
            {
                throw new System.ServiceProcess.TimeoutException($"{service.ServiceName} did not reach {status} within {SpoolerTimeoutMilliseconds}ms");
            }

            await Task.Delay(PollMilliseconds, cToken);
            service.Refresh();
        }
    }
}
