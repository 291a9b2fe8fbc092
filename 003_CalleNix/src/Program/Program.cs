/*
 * Builds the service's generic host from Kestrel endpoint setup, the StartUp class and layered
 * JSON configuration, and returns it built but not yet started. On macOS, Kestrel listens on a
 * Unix socket and on TCP port 56564 on every interface. On other platforms, endpoint setup goes
 * through the certificate extension.
 */
using System.Diagnostics.CodeAnalysis;
using CalleNix.HostBuilders;
using Microsoft.Extensions.Hosting;
using CalleNix.Domain.Defaults;
using Microsoft.AspNetCore.Hosting;
using Microsoft.Extensions.Configuration;
using System.Net;
using System.Runtime.InteropServices;

namespace CalleNix.Program
{
    /// <summary>
    /// This class implements the bootstrap of the web service "Program".
    /// </summary>
    [ExcludeFromCodeCoverage]
    public static class AgentProcess {

        /// <summary>
        /// Creates the default host builder implementation that defines the entry point of the process.
        /// </summary>
        /// <param name="args">Command line arguments.</param>
        public static IHost Init(string[] args)
        {
            return Host.CreateDefaultBuilder(args)
                .ConfigureWebHostDefaults(webBuilder =>
                {
                    if (RuntimeInformation.IsOSPlatform(OSPlatform.OSX))
                    {
                        webBuilder.ConfigureKestrel(options =>
                        {
                            options.ListenUnixSocket(ServiceDefaults.UnixSocketPath);
                            // IPAddress.Any accepts remote connections, so the admin endpoints
                            // rely on their own loopback check.
                            options.Listen(IPAddress.Any, 56564);
                        });
                    }
                    else
                    {
                        StartUpExtension.ConfigureCertificate(webBuilder);
                    }

                    webBuilder.UseStartup<StartUp>();

                    webBuilder.ConfigureAppConfiguration((hostBuilder, confBuilder) =>
                    {
                        // With optional set to false, these three files are required, and Build
                        // throws if one is missing; reloadOnChange rereads a file after it
                        // changes.
                        confBuilder.AddJsonFile(ServiceDefaults.ToolSettingsJsonPath, false, true);
                        confBuilder.AddJsonFile(ServiceDefaults.AgentSettingsJsonPath, false, true);
                        confBuilder.AddJsonFile(ServiceDefaults.AboutSettingsJsonPath, false, true);
                        // These two files may be absent; a later source overrides earlier ones for
                        // the same key.
                        confBuilder.AddJsonFile(ServiceDefaults.CertificateSettingsJsonPath, true, true);
                        confBuilder.AddJsonFile(ServiceDefaults.AgentProxySettingsJsonPath, true, true);
                    });
                })
                .UseWindowsService()
                .Build();
        }
    }
}
