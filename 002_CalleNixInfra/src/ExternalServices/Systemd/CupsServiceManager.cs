using System.Text.RegularExpressions;
using CalleNix.Domain.Commons;
using CalleNix.Domain.Defaults;
using Serilog;

namespace CalleNix.Infra.ExternalServices.Systemd;

/// <summary>
/// Drives systemd units through systemctl. Failures are logged, not thrown: CupsBackendInstaller
/// calls these from finally blocks, where a throw would skip the release of its lock.
/// </summary>
public class CupsServiceManager : IServiceManager
{
    private const int DefaultTimeoutMilliseconds = 30000;

    /// <summary>
    /// One token of letters, digits and @._:- only, since the name goes into the systemctl
    /// arguments.
    /// </summary>
    private static readonly Regex ValidServiceName = new(@"^[A-Za-z0-9@._:\-]+$", RegexOptions.Compiled);

    private readonly IUnixProcessCaller unixProcessCaller;

    public CupsServiceManager(IUnixProcessCaller unixProcessCaller)
    {
        this.unixProcessCaller = unixProcessCaller;
    }

    public void StartService(string serviceName, int timeoutMilliseconds)
    {
        CallSystemctl("start", serviceName, timeoutMilliseconds);
    }

    public void StopService(string serviceName, int timeoutMilliseconds)
    {
        CallSystemctl("stop", serviceName, timeoutMilliseconds);
    }

    /// <summary>
    /// --no-block only queues the restart, because stopping the unit also ends this process.
    /// </summary>
    public void RestartAgent()
    {
        CallSystemctl("--no-block restart", ServiceDefaults.SystemdServiceName, DefaultTimeoutMilliseconds);
    }

    public void StartCupsMonitor()
    {
        StartService(ServiceDefaults.MonitorService, DefaultTimeoutMilliseconds);
    }

    /// <summary>
    /// systemctl itself waits for the job to finish; past the timeout the call is left running and
    /// this returns.
    /// </summary>
    private void CallSystemctl(string command, string serviceName, int timeoutMilliseconds)
    {
        if (string.IsNullOrEmpty(serviceName) || !ValidServiceName.IsMatch(serviceName))
        {
            Log.Error("Invalid service name {0}", serviceName);
            return;
        }

        try
        {
            Task.Run(() => unixProcessCaller.CallProcess(ServiceDefaults.Systemctl, $"{command} {serviceName}"))
                .WaitAsync(TimeSpan.FromMilliseconds(timeoutMilliseconds))
                .GetAwaiter().GetResult();
        }
        catch (TimeoutException)
        {
            Log.Warning("systemctl {0} {1} did not finish within {2}ms", command, serviceName, timeoutMilliseconds);
        }
        catch (Exception e)
        {
            Log.Error(e, "systemctl {0} {1} failed", command, serviceName);
        }
    }
}
