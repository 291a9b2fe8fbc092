/*
 * Runs print-server discovery in the background and keeps logging in step with settings. Each
 * round asks the lister for servers, hands every server it reports to the SignalR client factory
 * through OnFound, logs the result at Debug level, then waits 60 seconds. A failing round is
 * logged and the loop continues. When the loop sees cancellation, it closes all clients held by
 * the shared manager.
 */
using CalleNix.Domain.Commons;
using CalleNix.Domain.Models.Settings;
using CalleNix.Infra.Commons;
using CalleNix.Infra.SignalR.Agent;
using CalleNix.Domain.Models;
using CalleNix.Infra.SignalR.Agent.Factories;
using Serilog;
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Text.Json;
using Serilog.Events;
using Microsoft.Extensions.Options;
using CalleNix.Domain.Defaults;

namespace CalleNix.UICaller.HostedServices
{
  class AgentSignalRIntegration : TorrelioBackgroundService
  {
    private readonly IPrintServerLister printServerLister;
    private readonly IAgentSignalRClientFactory factory;
    private readonly IAgentSignalRClientManager agentSignalRClientManager;

    static JsonSerializerOptions jsonOpts = new JsonSerializerOptions { WriteIndented = true };
    public AgentSignalRIntegration(
      IPrintServerLister printServerLister,
      IAgentSignalRClientFactory factory,
      IAgentSignalRClientManager agentSignalRClientManager,
      IOptionsMonitor<UiCallerSettings> settings)
    {
      this.printServerLister = printServerLister;
      this.factory = factory;
      this.agentSignalRClientManager = agentSignalRClientManager;

      // Applies the current settings at once, then rebuilds the logger whenever the settings
      // change.
      SetUpLogs(settings.CurrentValue);
      settings.OnChange(SetUpLogs);
    }


    protected override async Task ExecuteInternalAsync(CancellationToken cToken)
    {
      while (!cToken.IsCancellationRequested) {
        try {
          var servers = printServerLister.GetPrinterServerList(OnFound, cToken);
          // The check skips serializing the server list when Debug is off.
          if (Log.IsEnabled(LogEventLevel.Debug))
            Log.Debug("Server discovery returned: {0}",
                      JsonSerializer.Serialize(servers, jsonOpts));
        }
        catch (Exception e) {
          Log.Error(e, "Error in SignalR integration");
        }
        await Task.Delay(TimeSpan.FromSeconds(60), cToken);
      }
      agentSignalRClientManager.CloseAll();
    }


    void OnFound(RemoteServer server)
    {
      // The out result is discarded, so whether creation succeeded is not acted on here.
      factory.TryCreate(server, false, string.Empty, out var _);
    }

    private void SetUpLogs(UiCallerSettings newSettings)
    {
      // Flushes and disposes the previous logger before the new one opens the same non-shared log
      // file. 1024 * 1024 * 1024 is 1 GiB; with rolling off, Serilog stops writing once the file
      // reaches that size.
      Log.CloseAndFlush();
      Log.Logger = new LoggerConfiguration()
       .MinimumLevel.Is(newSettings.LogLevel)
        .WriteTo.Console(
          outputTemplate: "[{Timestamp:HH:mm:ss} {Level:u3}] {Message:lj}{NewLine}{Exception}")
        .WriteTo.File(path: ServiceDefaults.UiCallerLogPath,
          outputTemplate: "{Timestamp:yyyy-MM-dd HH:mm:ss.fff zzz} [{Level:u3}] {Message:lj}{NewLine}{Exception}",
          fileSizeLimitBytes: 1024 * 1024 * 1024,
          rollOnFileSizeLimit: false,
          shared: false,
          retainedFileCountLimit: 31)
        .CreateLogger();
    }
  }
}
