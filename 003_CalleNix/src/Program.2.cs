/*
 * Starts the service. Loggers are rolled and set up, Windows-only preparation runs and a default
 * database settings file is written if missing; only then is the host built, started and awaited
 * until shutdown. Failures in Windows preparation are logged and ignored, while a failure from the
 * host is written as an error event and rethrown.
 */
using CalleNix.Domain.Models;
using CalleNix.Domain.Models.Settings;
using CalleNix.Domain.Defaults;
using Serilog;
using CalleNix.Domain.Features.Loggers;
using CalleNix.Domain.Features.Settings;
using CalleNix.Infra.Commons;
using CalleNix.Infra.ExternalServices.WinRegistry;
using CalleNix.Infra.ExternalServices.Auditing;
using CalleNix.Infra.ExternalServices.Releaser;
using CalleNix.Infra.ExternalServices.WinSpool;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.InteropServices;
using System.Text.Json;

[ExcludeFromCodeCoverage]
internal static class Program
{
    /// <summary>
    /// Shared indented serializer options used when writing the settings file.
    /// </summary>
    private static readonly JsonSerializerOptions jsonOpts = new JsonSerializerOptions { WriteIndented = true };

    public static async Task Main(string[] args)
    {
        // Setup logs
        LogHelper.RollLoggers();
        LogHelper.SetupGlobalLogger();
        Log.Information("Service is starting");

        // On Windows, prepare registries and legacy settings
        PrepareWindowsEnvironment();

        // Create settings files if they don't exist
        CreateSettingsFilesIfNotExists();

        // Start host
        try
        {
            var host = CalleNix.Program.AgentProcess.Init(args);
            await host.StartAsync();
            // The task returned by Main completes only once the host shuts down.
            await host.WaitForShutdownAsync();
        }
        catch (Exception ex)
        {
            LogHelper.WriteErrorEvent(ex.Message);
            // Rethrowing keeps the exception as the outcome of Main after it has been recorded.
            throw;
        }
    }

    public static void PrepareWindowsEnvironment()
    {
        if (!RuntimeInformation.IsOSPlatform(OSPlatform.Windows)) return;
        
        // Any exception in these steps is logged and swallowed, so startup continues with whatever
        // steps had already completed.
        try
        {
            // Objects
            FileAdapter file = new FileAdapter();
            // The registry helper and file objects are shared by the legacy loader, the auditing
            // path and the WinModules integration.
            FileSystem fileSystem = new FileSystem();
            RegistryHelper winRegistry = new RegistryHelper();

            // load legacy settings
            var legacySettingsLoader = new LegacySettingsLoader(winRegistry, new ToolParametersFeature(file, fileSystem), fileSystem, file, new WinPrinterRegistry(winRegistry));
            legacySettingsLoader.LoadLegacySettings();

            // Auditing install path
            AuditingInstallPath auditingPath = new AuditingInstallPath(winRegistry, file);
            auditingPath.SetInstallPath();
            auditingPath.LoadAuditingInfo();

            // initialize WinModules integration
            WinModulesIntegration winModulesIntegration = new WinModulesIntegration(winRegistry);
            winModulesIntegration.IntegrateWithReleaser();
            winModulesIntegration.StopLegacyServices();
        }
        catch (Exception ex)
        {
            Log.Error(ex, "Error preparing Windows environment");
        }
    }

    public static void CreateSettingsFilesIfNotExists()
    {
        // Create database settings file if not exists
        if (!File.Exists(ServiceDefaults.DatabaseSettingsJsonPath))
        {
            var defaultValues = new DatabaseSettings();
            File.WriteAllText(ServiceDefaults.DatabaseSettingsJsonPath, JsonSerializer.Serialize(defaultValues, jsonOpts));
        }
    }
}
