using System.Diagnostics.CodeAnalysis;

using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Server.Kestrel.Core;
using Microsoft.Extensions.Configuration;

using CalleNix.Domain.Defaults;
using CalleNix.Domain.Models.Settings;

using Serilog;

using BuilderExtension = Microsoft.AspNetCore.Hosting.WebHostBuilderKestrelExtensions;

namespace CalleNix.HostBuilders
{
    [ExcludeFromCodeCoverage]
    public static class StartUpExtension
    {
        /// <summary>
        /// Configure the certificate for the API.
        /// </summary>
        /// <param name="webBuilder">The <see cref="IWebHostBuilder"/>.</param>
        public static void ConfigureCertificate(this IWebHostBuilder webBuilder)
        {
            BuilderExtension.ConfigureKestrel(webBuilder, (hostingContext, options) =>
            {
                // The TLS certificate is required to call the API during the plugin installation.
                // If no certificate is defined in the certificateSettings.json file, a
                // default certificate is used.
                try
                {
                    // HTTPS listens on 56571 on all interfaces.
                    options.Listen(System.Net.IPAddress.Any, 56571, listenOptions =>
                    {
                        // Whether the settings file exists decides between the configured
                        // certificate and the default one.
                        if (File.Exists(ServiceDefaults.CertificateSettingsJsonPath))
                        {
                            var settings = hostingContext.Configuration.Get<CertificateSettings>();

                            // If the settings file exists but its certificate path does not,
                            // startup fails. There is no fallback to the default certificate in
                            // that case.
                            if (!File.Exists(settings.CertificatePath))
                            {
                                Log.Error("The certificate file was not found in the path: {0}", settings.CertificatePath);
                                throw new FileNotFoundException("The certificate file was not found.", settings.CertificatePath);
                            }

                            listenOptions.UseHttps(settings.CertificatePath, settings.CertificatePassword);
                        }
                        else
                        {
                            // This is the case when the certificateSettings.json file is not defined.
                            // The default certificate is used.
                            listenOptions.UseHttps(ServiceDefaults.CertificateFile);
                        }
                    });

                    // Port 56564 listens on all interfaces without TLS.
                    options.Listen(System.Net.IPAddress.Any, 56564);
                }
                catch (Exception)
                {
                    // The error is logged and then rethrown, so the listen configuration fails
                    // instead of going ahead partly set up.
                    Log.Error("Error while configuring the certificate.");
                    throw;
                }
            });
        }
    }
}
