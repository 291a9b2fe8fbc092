/*
 * Sets Kestrel's listening endpoints and the certificate each HTTPS endpoint uses. It registers
 * three HTTPS ports on all interfaces, one plain HTTP port on localhost and, outside Windows, a
 * Unix domain socket. Any exception is logged and rethrown, so startup fails. For each HTTPS
 * endpoint, the certificate named in the certificate settings is tried first, and the default
 * certificate file is used when those settings are absent or do not work.
 */
using Microsoft.AspNetCore.Hosting;
using Microsoft.Extensions.Configuration;
using CalleNix.Domain.Defaults;
using CalleNix.Domain.Features.Settings;
using CalleNix.Domain.Models.Settings;
using Serilog;
using System.Diagnostics.CodeAnalysis;
using System.Net;
using System.Runtime.InteropServices;
using System.Security.Cryptography.X509Certificates;

namespace CalleNix.Extensions
{
    [ExcludeFromCodeCoverage(Justification = "Não há sentido em testar a injeção de dependências e métodos do HostBuilder")]
    public static class StartUpExtension
    {
        public static void ConfigureCertificate(this IWebHostBuilder webBuilder)
        {
            webBuilder.ConfigureKestrel((hostingContext, options) =>
            {
                try
                {
                    options.Listen(IPAddress.Any, ServiceDefaults.CalleNixPortHttps, listenOptions =>
                    {
                        ConfigureCertificate(hostingContext, listenOptions);
                    });

                    options.Listen(IPAddress.Any, ServiceDefaults.CalleNixPublicPortHttps, listenOptions =>
                    {
                        ConfigureCertificate(hostingContext, listenOptions);
                    });

                    options.Listen(IPAddress.Any, ServiceDefaults.CalleNixAdminPortHttps, listenOptions =>
                    {
                        ConfigureCertificate(hostingContext, listenOptions);
                    });

                    // The HTTP port is bound to localhost only. WinJobController checks this same
                    // local port to accept only internal calls.
                    options.ListenLocalhost(ServiceDefaults.CalleNixPortHttp);

                    if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows) == false)
                    {
                        // A socket file already at this path would make the Unix socket bind fail,
                        // so it is deleted before listening.
                        if (File.Exists(ServiceDefaults.UnixHttpSocketPath))
                        {
                            File.Delete(ServiceDefaults.UnixHttpSocketPath);
                        }

                        options.ListenUnixSocket(ServiceDefaults.UnixHttpSocketPath);
                    }
                }
                catch (Exception ex)
                {
                    Log.Error(ex, "Error while configuring the certificate");
                    throw;
                }
            });
        }


        /// <summary>
        /// This runs once per HTTPS endpoint, so the settings are bound, decrypted and validated
        /// three times. It falls back to ServiceDefaults.CertificateFile when the settings JSON
        /// file is absent or TryConfigureHttpCertificate returns false.
        /// </summary>
        private static void ConfigureCertificate(WebHostBuilderContext hostingContext, Microsoft.AspNetCore.Server.Kestrel.Core.ListenOptions listenOptions)
        {
            if (File.Exists(ServiceDefaults.CertificateSettingsJsonPath) && TryConfigureHttpCertificate(hostingContext, listenOptions))
            {
                return;
            }

            listenOptions.UseHttps(ServiceDefaults.CertificateFile);
        }

        private static bool TryConfigureHttpCertificate(WebHostBuilderContext hostingContext, Microsoft.AspNetCore.Server.Kestrel.Core.ListenOptions listenOptions)
        {
            var config = hostingContext.Configuration;
            // The whole application configuration, not a section, is bound to CertificateSettings.
            // A null result or a blank CertificatePath means no custom certificate, so the
            // fallback applies.
            var certSettings = config.Get<CertificateSettings>();

            if (certSettings == null || string.IsNullOrWhiteSpace(certSettings.CertificatePath))
            {
                return false;
            }

            // The path and password are decrypted with a keyring built directly here from concrete
            // file and permission helpers, rather than resolved from dependency injection.
            certSettings.DecryptCertificateSettings(new Infra.Commons.Crypto.Keyring(
                new Infra.Commons.FileAdapter(),
                new Infra.Commons.FileSystem(),
                new Infra.Commons.Chmod(new Infra.Commons.RuntimeHelper())));

            if (ValidateCertificate(certSettings))
            {
                listenOptions.UseHttps(certSettings.CertificatePath!, certSettings.CertificatePassword);
                return true;
            }

            return false;
        }

        private static bool ValidateCertificate(CertificateSettings certSettings)
        {
            try
            {
                if (!File.Exists(certSettings.CertificatePath))
                {
                    Log.Error("The SSL/TLS certificate file was not found in the path: {0}", certSettings.CertificatePath!);
                    return false;
                }

                var certificates = new X509Certificate2Collection();
                // Importing the file with the decrypted password confirms that the path, format
                // and password work before Kestrel is told to use them. Any failure is logged and
                // returns false, which sends the caller to the default certificate.
                certificates.Import(certSettings.CertificatePath!, certSettings.CertificatePassword, X509KeyStorageFlags.PersistKeySet);
                return true;
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Invalid SSL/TLS certificate settings");
                return false;
            }
        }
    }
}
