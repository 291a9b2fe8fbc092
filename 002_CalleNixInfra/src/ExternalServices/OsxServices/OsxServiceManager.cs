using System.Text.RegularExpressions;
using Microsoft.Extensions.Hosting;
using CalleNix.Domain.Commons;
using CalleNix.Domain.Defaults;
using CalleNix.Infra.ExternalServices.Systemd;
using Serilog;

namespace CalleNix.Infra.ExternalServices.OsxServices;

/// <summary>
/// Drives launchd through launchctl. Services are named by their plist path, as
/// ServiceDefaults.CupsService is on macOS. Failures are logged, not thrown, as in
/// CupsServiceManager.
/// </summary>
public class OsxServiceManager : IServiceManager
{
    private const string Launchctl = "/bin/launchctl";
    private const int DefaultTimeoutMilliseconds = 30000;

    /// <summary>
    /// One token of letters, digits and @._:/- only, since the name goes into the launchctl
    /// arguments.
    /// </summary>
    private static readonly Regex ValidServiceName = new(@"^[A-Za-z0-9@._:/\-]+$", RegexOptions.Compiled);

    private readonly IUnixProcessCaller unixProcessCaller;
    private readonly IHostApplicationLifetime lifetime;

    public OsxServiceManager(IUnixProcessCaller unixProcessCaller, IHostApplicationLifetime lifetime)
    {
        this.unixProcessCaller = unixProcessCaller;
        this.lifetime = lifetime;
    }

    public void StartService(string serviceName, int timeoutMilliseconds)
    {
        CallLaunchctl("load", serviceName, timeoutMilliseconds);
    }

    public void StopService(string serviceName, int timeoutMilliseconds)
    {
        CallLaunchctl("unload", serviceName, timeoutMilliseconds);
    }

    /// <summary>
    /// The agent cannot unload its own daemon and load it again, so it exits with a failure code
    /// and launchd starts it again.
    /// </summary>
    public void RestartAgent()
    {
        Log.Information("Restarting the agent");
        Environment.ExitCode = 1;
        lifetime.StopApplication();
    }

    /// <summary>
    /// launchctl start takes the job label, not a plist path.
    /// </summary>
    public void StartCupsMonitor()
    {
        CallLaunchctl("start", ServiceDefaults.MonitorService, DefaultTimeoutMilliseconds);
    }

    private void CallLaunchctl(string command, string serviceName, int timeoutMilliseconds)
    {
        if (string.IsNullOrEmpty(serviceName) || !ValidServiceName.IsMatch(serviceName))
        {
            Log.Error("Invalid service name {0}", serviceName);
            return;
        }

        try
        {
            Task.Run(() => unixProcessCaller.CallProcess(Launchctl, $"{command} {serviceName}"))
                .WaitAsync(TimeSpan.FromMilliseconds(timeoutMilliseconds))
                .GetAwaiter().GetResult();
        }
        catch (TimeoutException)
        {
            Log.Warning("launchctl {0} {1} did not finish within {2}ms", command, serviceName, timeoutMilliseconds);
        }
        catch (Exception e)
        {
            Log.Error(e, "launchctl {0} {1} failed", command, serviceName);
        }
    }
}
