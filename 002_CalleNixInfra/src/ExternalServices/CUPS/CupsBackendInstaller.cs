using Microsoft.Extensions.Hosting;
using CalleNix.Domain.Commons;
using CalleNix.Domain.Defaults;
using CalleNix.Domain.Features.CUPS;
using CalleNix.Domain.Features.PrinterMonitoring.CUPS;
using CalleNix.Domain.Models;
using CalleNix.Infra.ExternalServices.Systemd;
using Serilog;
using System.Text.RegularExpressions;

namespace CalleNix.Infra.ExternalServices.CUPS
{
    /// <summary>
    /// Points every CUPS queue at the torrelio backend by rewriting the DeviceURI lines in the
    /// printers file. The rewrite is undone when the application stops.
    /// </summary>
    public class CupsBackendInstaller : ICupsBackendInstaller, IDisposable
    {
        /// <summary>
        /// Registration of the stop callback; disposing it detaches ReturnOriginalBackends from
        /// ApplicationStopped.
        /// </summary>
        private readonly IDisposable stopEvent;
        private readonly ICupsPrintersParser cupsPrintersParser;
        private readonly IServiceManager serviceManager;
        private readonly IFile file;
        private bool disposedValue;
        /// <summary>
        /// Static, so Install calls on any instance run one at a time.
        /// </summary>
        private static readonly SemaphoreSlim Semaphore = new(1, 1);

        public CupsBackendInstaller(ICupsPrintersParser cupsPrintersParser, IServiceManager serviceManager, IHostApplicationLifetime hostApplicationLifetime, IFile file)
        {
            stopEvent = hostApplicationLifetime.ApplicationStopped.Register(() =>
            {
                ReturnOriginalBackends();
            });
            this.cupsPrintersParser = cupsPrintersParser;
            this.serviceManager = serviceManager;
            this.file = file;
        }

        public async Task Install(CancellationToken cToken)
        {
            // If cToken is cancelled while waiting, the exception is thrown before the try, so the
            // finally neither releases a semaphore that was never taken nor restarts services.
            await Semaphore.WaitAsync(cToken);
            try
            {
                var printers = cupsPrintersParser.Parse();

                // Rewrites only when some printer still has a non-torrelio URI. Printers without a
                // URI don't count.
                if (printers.Any(p => p.DeviceUri != null && !p.DeviceUri.ToString().Contains("torrelio://", StringComparison.InvariantCultureIgnoreCase)))
                {
                    ReplaceFile();
                }
            }
            catch (Exception ex)
            {
                // Parse and file errors are logged here instead of reaching the caller.
                Log.Error(ex, "Error installing torrelio:// backend");
            }
            finally
            {
                // Runs after success, failure, or no rewrite at all, restarting cups after
                // ReplaceFile stopped it.
                serviceManager.StartService("cups");
                serviceManager.StartService("torrelio-print-agent-monitor");
                Semaphore.Release();
            }
        }

        private void ReplaceFile()
        {
            // cups stays stopped from here until Install's finally block starts it again, so the
            // read, replace and write happen while the service is down.
            serviceManager.StopService("cups");
            var fileText = file.ReadAllText(ServiceDefaults.CupsPrintersPath);
            fileText = Regex.Replace(fileText, @"DeviceURI\s*([^\s]+)://(.*/?)", TorrelioBackendInserter, RegexOptions.Multiline | RegexOptions.ECMAScript);
            file.WriteAllText(ServiceDefaults.CupsPrintersPath, fileText);
        }

        private void ReturnOriginalBackends()
        {
            try
            {
                serviceManager.StopService("cups");
                var fileText = file.ReadAllText(ServiceDefaults.CupsPrintersPath);
                fileText = Regex.Replace(fileText, @"DeviceURI\s*" + Regex.Escape("torrelio") + @"://([^\s/]+)/", TorrelioBackendRemover, RegexOptions.Multiline | RegexOptions.ECMAScript);
                file.WriteAllText(ServiceDefaults.CupsPrintersPath, fileText);
            }
            finally
            {
                // cups is restarted even if the read or the write threw.
                serviceManager.StartService("cups");
            }
        }

        private string TorrelioBackendRemover(Match match)
        {
            var splitMatches = match.Groups[1].ToString().Split('@');
            if (splitMatches.Length == 2)
            {
                return $"DeviceURI {splitMatches[1]}://{splitMatches[0]}@";
            }
            else
            {
                // With no '@', or more than one, the first piece is taken as the scheme.
                return "DeviceURI " + splitMatches[0] + "://";
            }
        }

        private string TorrelioBackendInserter(Match match)
        {
            if (match.Groups[0].ToString().Contains("torrelio://"))
            {
                return match.ToString();
            }
            var printer = match.Groups[1].ToString();
            var address = match.Groups[2].ToString();
            var splitMatches = address.Split('@');
            if (splitMatches.Length == 2)
            {
                printer = splitMatches[0] + "@" + printer;
                address = splitMatches[1];
            }
            return $"DeviceURI torrelio://{printer}/{address}";
        }

        #region Dispose

        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                // After this, the installer no longer restores backends when the application
                // stops; disposedValue makes a second call do nothing.
                stopEvent?.Dispose();
                disposedValue = true;
            }
        }

        public void Dispose()
        {
            // Não altere este código. Coloque o código de limpeza no método 'Dispose(bool disposing)'
            Dispose(disposing: true);
            GC.SuppressFinalize(this);
        }

        #endregion
    }
}
