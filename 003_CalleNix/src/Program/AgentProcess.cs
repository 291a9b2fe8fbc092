/*
 * Builds the agent's host: a web host configured through StartUp, certificate setup, and a set of
 * per-machine JSON configuration files, wrapped with Windows service support. Init only builds the
 * host; the caller must run the returned IHost.
 */
using Microsoft.AspNetCore.Hosting;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Hosting;
using CalleNix.Domain.Defaults;
using CalleNix.Extensions;
using CalleNix.HostBuilders;
using System.Diagnostics.CodeAnalysis;

namespace CalleNix.Program;

/// <summary>
/// Class to Initiate Agent Process
/// </summary>
[ExcludeFromCodeCoverage]
public static class AgentProcess
{
    /// <summary>
    /// Method to Initiate Agent Process
    /// </summary>
    public static IHost Init(string[] args)
    {
        return Host.CreateDefaultBuilder(args)
            .ConfigureWebHostDefaults(webBuilder =>
            {
                // Apply Server specific configurations for resigning Certificate in server.
                webBuilder.ConfigureCertificate();
                // Apply Standard ASP.NET Core configurations
                webBuilder.UseStartup<StartUp>();

                // When two sources share a key, the one added later wins, so appsettings.json,
                // added last, overrides matching values from the settings files above it.
                webBuilder.ConfigureAppConfiguration((hostBuilder, confBuilder) =>
                {
                    // Configure Per Machine Tool Settings Configuration Files
                    confBuilder.AddJsonFile(ServiceDefaults.ToolSettingsJsonPath, optional: false, reloadOnChange: true);
                    // Files marked optional: false must exist, or building the host fails. With
                    // reloadOnChange, IOptionsMonitor consumers see edits while the process is
                    // running.
                    confBuilder.AddJsonFile(ServiceDefaults.AgentSettingsJsonPath, optional: false, reloadOnChange: true);
                    confBuilder.AddJsonFile(ServiceDefaults.AboutSettingsJsonPath, optional: false, reloadOnChange: true);
                    confBuilder.AddJsonFile(ServiceDefaults.CertificateSettingsJsonPath, optional: true, reloadOnChange: true);
                    confBuilder.AddJsonFile(ServiceDefaults.AgentProxySettingsJsonPath, optional: true, reloadOnChange: true);
                    confBuilder.AddJsonFile(ServiceDefaults.DatabaseSettingsJsonPath, optional: true, reloadOnChange: true);
                    // appsettings.json may be absent and is not watched for changes, so edits to
                    // it take effect only after a restart.
                    confBuilder.AddJsonFile("appsettings.json", optional: true, reloadOnChange: false);
                });
            })
            .UseWindowsService()
            .Build();
    }
}
