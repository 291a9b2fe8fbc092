/*
 * Sets up a global Serilog logger that writes Debug-level and higher to the console, then
 * registers the application's services in the host's dependency-injection container. Most adapters
 * are registered as transient, so each resolution gets a new instance. The port utilities and the
 * print-server lister are picked once, by operating system, so each process has exactly one
 * IPortUtils and one IPrintServerLister registration. The SignalR client manager and factory are
 * singletons, so every consumer, including the hosted integration service registered last, shares
 * one instance for the process lifetime.
 */
using Microsoft.Extensions.DependencyInjection;
using CalleNix.Domain.Commons;
using CalleNix.Domain.Commons.Crypto;
using CalleNix.Domain.Features.CUPS;
using CalleNix.Domain.ExternalServices.Agent;
using CalleNix.Domain.ExternalServices.WinRegistry;
using CalleNix.Domain.ExternalServices.WinSpool;
using CalleNix.Infra.Commons;
using CalleNix.Infra.Commons.Crypto;
using CalleNix.Infra.Commons.Helpers;
using CalleNix.Infra.ExternalServices.Agent;
using CalleNix.Infra.ExternalServices.CUPS;
using CalleNix.Infra.ExternalServices.WinRegistry;
using CalleNix.Infra.ExternalServices.WinSpool;
using CalleNix.Infra.Native.QtPopUp;
using CalleNix.Infra.Web;
using Serilog;
using System.Runtime.InteropServices;
using CalleNix.UICaller.HostedServices;
namespace CalleNix.UICaller.HostBuilders
{
    public static class StartUp
    {
        public static void ConfigureServices(IServiceCollection services)
        {
            // Assigning the static Log.Logger here is what makes the static Log calls in the
            // hosted service write to the console.
            Log.Logger = new LoggerConfiguration()
                .MinimumLevel.Debug()
                .WriteTo.Console()
                .CreateLogger();

            services.AddTransient<IQtPopUpCaller, QtPopUpCaller>();
            services.AddTransient<IRuntimeHelper, RuntimeHelper>();
            services.AddTransient<IFile, FileAdapter>();
            services.AddTransient<IFileSystem, FileSystem>();
            services.AddTransient<IProxyKeyring, ProxyKeyring>();
            // The namespace qualifier selects the project's own factory interface over any other
            // type with the same name.
            services.AddTransient<Infra.Web.IHttpClientFactory, HttpClientFactory>();
            services.AddTransient<IAgentHttpClient, AgentHttpClient>();
            services.AddTransient<INetworkHelper, NetworkHelper>();
            services.AddTransient<ISystemUtils, SystemUtils>();

            // This runs once at startup, and every non-Windows system takes the else branch.
            // Interfaces registered in only one branch, such as IRegistryHelper, cannot be
            // resolved on the other platform.
            if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
            {
                services.AddTransient<IRegistryHelper, RegistryHelper>();
                services.AddTransient<ILexmarkPortUtil, LexmarkPortUtil>();
                services.AddTransient<IWsdPortUtils, WsdPortUtils>();
                services.AddTransient<ITcpIpPortUtil, TcpIpPortUtil>();
                services.AddTransient<IPortUtils, WinPortUtils>();
                services.AddTransient<IWinSpoolAdapter, WinSpoolAdapter>();
                services.AddTransient<IPrintServerLister, WinPrintServerLister>();
            }
            else
            {
                services.AddTransient<ICupsPrintersParser, CupsPrintersParser>();
                services.AddTransient<IUnixProcessCaller, UnixProcessCaller>();
                services.AddTransient<IPortUtils, CupsPortUtils>();
                services.AddTransient<IPrintServerLister, CupsPrintServerLister>();
            }

            // Singletons keep one manager and one factory alive until the host is disposed.
            services.AddSingleton<IAgentSignalRClientManager, AgentSignalRClientManager>();
            services.AddSingleton<IAgentSignalRClientFactory, AgentSignalRClientFactory>();
            // The host starts this service when Run is called and stops it on shutdown.
            services.AddHostedService<AgentSignalRIntegration>();
        }
    }
}
