/*
 * Starts the agent service by setting up logging, then on Windows preparing legacy settings,
 * auditing paths and module integration, then building, starting and running the host until
 * shutdown. On macOS, once the host has started, permissions on the Unix socket path are set.
 * Failures during Windows preparation are logged and ignored. Failures while starting or running
 * the host are written as an error event and rethrown.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Server.Kestrel.Core;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using CalleNix.Domain.Commons;
using CalleNix.Domain.Defaults;
using CalleNix.Domain.Features.Loggers;
using CalleNix.Domain.Features.Settings;
using CalleNix.Domain.Models.Mapper;
using CalleNix.Domain.Models.Settings;
using CalleNix.Infra.Commons;
using CalleNix.Program;
using CalleNix.Infra.ExternalServices.Auditing;
using CalleNix.Infra.ExternalServices.Releaser;
using CalleNix.Infra.ExternalServices.WinRegistry;
using CalleNix.Infra.ExternalServices.WinSpool;
using Serilog;
using Serilog.Events;

[ExcludeFromCodeCoverage]
internal static class Program {
    public static async Task Main(string[] args) {
        // Loggers are rolled and the global logger is configured before the first Log call below,
        // so the start message is recorded.
        LogHelper.RollLoggers();
        LogHelper.SetupGlobalLogger();

        Log.Information("Service is starting");

        // Runs before the host is built; it returns at once on other platforms and catches its own
        // exceptions, so a failure here never stops startup.
        PrepareWindowsEnvironment();

        try {
            var host = AgentProcess.Init(args);
            await host.StartAsync();
            if (RuntimeInformation.IsOSPlatform(OSPlatform.OSX)) {
                // Blocks the thread for five seconds after StartAsync returns, so the permission
                // change happens only after that delay.
                Thread.Sleep(5000);
                IChmod chmod = new Chmod(new RuntimeHelper());
                // 110110110 => permissions values on this OS = 666
                chmod.Set(ServiceDefaults.UnixSocketPath, (IChmod.ChmodPermissions)438);
            }
            await host.WaitForShutdownAsync();
        } catch (Exception ex) {
            LogHelper.WriteErrorEvent(ex.Message);
            // Rethrows after logging, so the exception leaves Main and the process ends with an
            // error.
            throw;
        }
    }

    public static void PrepareWindowsEnvironment() {
        if (!RuntimeInformation.IsOSPlatform(OSPlatform.Windows)) {
            return;
        }

        try {
            var fileAdapter = new FileAdapter();
            var fileSystem = new FileSystem();
            var registryHelper = new RegistryHelper();

            var toolParametersFeature = new ToolParametersFeature(fileAdapter, fileSystem);
            var legacySettingsLoader = new LegacySettingsLoader(registryHelper, toolParametersFeature, fileSystem, fileAdapter, new WinPrinterRegistry(registryHelper));

            legacySettingsLoader.LoadLegacySettings();

            var auditingInstallPath = new AuditingInstallPath(registryHelper, fileAdapter);
            auditingInstallPath.SetInstallPath();
            auditingInstallPath.LoadAuditingInfo();

            var winModulesIntegration = new WinModulesIntegration(registryHelper);
            winModulesIntegration.IntegrateWithReleaser();
            winModulesIntegration.StopLegacyServices();
        } catch (Exception ex) {
            Log.Error("Error preparing Windows environment: {0}", ex.Message);
        }
    }
}
