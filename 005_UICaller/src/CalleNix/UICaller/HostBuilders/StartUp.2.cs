/*
 * Registers the services the UI caller host resolves and installs a provisional logger. Settings
 * are bound from the configuration, and common helpers are registered as transient, so each
 * resolution builds a new instance. The port and print-server-listing implementations are chosen
 * by operating system: spooler and registry types on Windows, CUPS types on Linux and macOS. The
 * SignalR client factory and manager are singletons, and the discovery service that takes them in
 * its constructor is added as a hosted service, so it starts with the host.
 */
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using CalleNix.Domain.Commons;
using CalleNix.Domain.Web;
using CalleNix.Infra.Web;
using CalleNix.Infra.Commons;
using CalleNix.Infra.Commons.Crypto;
using CalleNix.Infra.Commons.Helpers;
using Serilog;
using System.Runtime.InteropServices;
using CalleNix.Domain.Features.CUPS;
using CalleNix.Infra.ExternalServices.CUPS;
using CalleNix.Infra.ExternalServices.WinRegistry;
using CalleNix.Infra.ExternalServices.WinSpool;
using CalleNix.Domain.ExternalServices.Agent;
using CalleNix.Domain.ExternalServices.WinRegistry;
using CalleNix.Domain.ExternalServices.WinSpool;
using CalleNix.Infra.ExternalServices.Agent;
using CalleNix.Domain.Commons.Crypto;
using Serilog.Events;
using CalleNix.UICaller.HostedServices;
using CalleNix.Domain.Models.Settings;
using CalleNix.Infra.SignalR.Agent;
using CalleNix.Infra.SignalR.Agent.Factories;
using CalleNix.Infra.Native.QtPopUp;

using IHttpClientFactory = CalleNix.Domain.Web.IHttpClientFactory;
using IPortUtils = CalleNix.Domain.Commons.IPortUtils;
namespace CalleNix.UICaller.HostBuilders
{
  public static class StartUp
  {
    public static void ConfigureServices(HostBuilderContext context,
      IServiceCollection services)
    {
      // Provisional logger that writes only Fatal events to the console; it stays in effect until
      // the hosted service's constructor replaces it with one built from the configured log level.
      Log.Logger = new LoggerConfiguration()
        .MinimumLevel.Is(LogEventLevel.Fatal)
        .WriteTo.Console(outputTemplate: "[{Timestamp:HH:mm:ss} {Level:u3}] {Message:lj}{NewLine}{Exception}")
        .CreateLogger();

      // Binds UiCallerSettings to the root configuration, so its properties come from top-level
      // keys, including those in the optional JSON settings file added in Program.
      services.Configure<UiCallerSettings>(context.Configuration);
      services.AddTransient<IRuntimeHelper, RuntimeHelper>();
      services.AddTransient<IFileSystem, FileSystem>();
      services.AddTransient<IFile, FileAdapter>();
      services.AddTransient<IProxyKeyring, ProxyKeyring>();
      services.AddTransient<IHttpClientFactory, HttpClientFactory>();
      services.AddTransient<IAgentHttpClient, AgentHttpClient>();
      services.AddTransient<INetworkHelper, NetworkHelper>();
      services.AddTransient<ISystemUtils, SystemUtils>();
      services.AddTransient<IQtPopUpCaller, QtPopUpCaller>();

      // Exactly one branch runs, by the current OS; on any platform other than these three, none
      // of the port, parser or print-server-lister interfaces below is registered.
      if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows)) {
        services.AddTransient<IWinSpoolAdapter, WinSpoolAdapter>();
        services.AddTransient<IPortUtils, WinPortUtils>();
        services.AddTransient<ITcpIpPortUtil, TcpIpPortUtil>();
        services.AddTransient<IWsdPortUtils, WsdPortUtils>();
        services.AddTransient<ILexmarkPortUtil, LexmarkPortUtil>();
        services.AddTransient<IRegistryHelper, RegistryHelper>();
        services.AddTransient<CalleNix.Infra.Commons.IPrintServerLister, WinPrintServerLister>();
      }
      else if (RuntimeInformation.IsOSPlatform(OSPlatform.Linux)) {
        services.AddTransient<ICupsPrintersParser, CupsPrintersParser>();
        services.AddTransient<IUnixProcessCaller, UnixProcessCaller>();
        services.AddTransient<IPortUtils, CupsPortUtils>();
        services.AddTransient<ICupsPrinterDnssdFinder, CupsPrinterDnssdFinder>();
        services.AddTransient<CalleNix.Infra.Commons.IPrintServerLister, CupsPrintServerLister>();
      }
      else if (RuntimeInformation.IsOSPlatform(OSPlatform.OSX)) {
        services.AddTransient<ICupsPrintersParser, CupsPrintersParser>();
        services.AddTransient<IUnixProcessCaller, UnixProcessCaller>();
        services.AddTransient<IPortUtils, CupsPortUtils>();
        services.AddTransient<ICupsPrinterDnssdFinder, CupsPrinterDnssdFinder>();
        services.AddTransient<CalleNix.Infra.Commons.IPrintServerLister, CupsPrintServerLister>();
      }
      // Singletons, so the hosted service and any other consumer share one factory and one manager
      // for the host's lifetime.
      services.AddSingleton<IAgentSignalRClientFactory, AgentSignalRClientFactory>();
      services.AddSingleton<IAgentSignalRClientManager, AgentSignalRClientManager>();
      services.AddHostedService<AgentSignalRIntegration>();
    }
  }
}
