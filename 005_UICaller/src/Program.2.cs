/*
 * Entry point that exits at once if another process with the same name is running in this session.
 * Otherwise it builds a default host with an optional JSON settings file and StartUp's
 * registrations, and runs it until shutdown.
 */
using Host = Microsoft.Extensions.Hosting.Host;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Hosting;
using CalleNix.Domain.Defaults;
using CalleNix.UICaller.HostBuilders;
using System.Diagnostics;
using System.Linq;

internal static class Program
{
  static void Main(string[] args)
  {
    if (IsProcessOpen())
      return;

    Host.CreateDefaultBuilder(args)
      .ConfigureAppConfiguration(cfg => {
        cfg.AddJsonFile(ServiceDefaults.UiCallerSettingsPath, true);
      })
      .ConfigureServices((context, service) => {
        StartUp.ConfigureServices(context, service);
      })
      .Build()
      .Run();
  }


  static bool IsProcessOpen()
  {
    var thisProcess = Process.GetCurrentProcess();
    var total = Process.GetProcesses().Count(p => {
        return p.ProcessName == thisProcess.ProcessName
          && p.SessionId == thisProcess.SessionId;
      });
    // The current process is counted too, so 2 or more means another instance exists.
    return total >= 2;
  }

}
