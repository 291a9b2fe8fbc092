/*
 * Starts and stops systemd units by running /usr/bin/systemctl through IUnixProcessCaller, after
 * checking each unit name against a fixed set of allowed characters. A rejected name is logged and
 * the call returns without running anything.
 */
using System.Text.RegularExpressions;
using CalleNix.Domain.Commons;
using Serilog;

namespace CalleNix.Infra.ExternalServices.Systemd;
public class ServiceManager : IServiceManager
{
    /// <summary>
    /// Allows letters, digits and @ . _ : - only. With no spaces allowed, the name stays a single
    /// systemctl argument. For example, cups.service passes, while "a b" fails.
    /// </summary>
    private static readonly Regex ValidServiceName = new(@"^[A-Za-z0-9@._:\-]+$", RegexOptions.Compiled);

    private readonly IUnixProcessCaller unixProcessCaller;

    public ServiceManager(IUnixProcessCaller unixProcessCaller)
    {
        this.unixProcessCaller = unixProcessCaller;
    }

    public void StartService(string serviceName)
    {
        if (!IsValidServiceName(serviceName)) return;

        unixProcessCaller.CallProcess("/usr/bin/systemctl", $"start {serviceName}");
    }

    public void StopService(string serviceName)
    {
        if (!IsValidServiceName(serviceName)) return;

        unixProcessCaller.CallProcess("/usr/bin/systemctl", $"stop {serviceName}");
    }

    /// <summary>
    /// A null name, an empty name or one failing the pattern is logged as an error; the callers
    /// then return silently instead of throwing.
    /// </summary>
    private static bool IsValidServiceName(string serviceName)
    {
        if (!string.IsNullOrEmpty(serviceName) && ValidServiceName.IsMatch(serviceName)) return true;

        Log.Error("Invalid service name {0}", serviceName);
        return false;
    }
}
