/*
 * Redirects CUPS queues through a backend scheme by rewriting the DeviceURI lines of the CUPS
 * printers file, and restores the original URIs when the host application stops. Install parses
 * the queues and rewrites the file only when some queue is not yet redirected. In its finally
 * block it restarts CUPS and the CUPS monitor. ReturnOriginalBackends runs from the
 * ApplicationStopped callback registered in the constructor and applies the inverse regex. Both
 * rewrites stop CUPS before reading the file and start it again after writing.
 */
using Microsoft.Extensions.Hosting;
using CalleNix.Domain.Commons;
using CalleNix.Domain.Defaults;
using CalleNix.Domain.Features.CUPS;
using CalleNix.Domain.Features.PrinterMonitoring.CUPS;
using CalleNix.Infra.ExternalServices.Systemd;
using Serilog;
using System.Text.RegularExpressions;
using System.Diagnostics.CodeAnalysis;

namespace CalleNix.Infra.ExternalServices.CUPS;

/// <summary>
/// Swaps each CUPS queue's DeviceURI to the torrelio backend on install and puts the original back
/// when the application stops.
/// </summary>
public class CupsBackendInstaller : ICupsBackendInstaller, IDisposable
{
    /// <summary>
    /// Registration of the stop callback; disposing it detaches ReturnOriginalBackends from
    /// ApplicationStopped, so no restore happens at shutdown after disposal.
    /// </summary>
    private readonly IDisposable stopEvent;

    private readonly ICupsPrintersParser cupsPrintersParser;
    private readonly IServiceManager serviceManager;
    private readonly IFile file;
    private bool disposedValue;

    // Cups is not thread safe.
    private static readonly SemaphoreSlim Semaphore = new(1, 1);

    public CupsBackendInstaller(
        ICupsPrintersParser cupsPrintersParser,
        IServiceManager serviceManager,
        IHostApplicationLifetime hostApplicationLifetime,
        IFile file)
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
        // The wait happens outside the try, so a cancelled wait throws without reaching the
        // finally and without releasing a slot it never took.
        await Semaphore.WaitAsync(cToken);
        try
        {
            // The printers file is rewritten only if at least one queue with a DeviceURI is not
            // already routed through the torrelio backend.
            var list = cupsPrintersParser.Parse();
            //substitute if not installed yet
            if (list.Any(p =>
                    p.DeviceUri is not null && !p.DeviceUri.ToString().Contains(ServiceDefaults.TorrelioBackendScheme + "://",
                        StringComparison.InvariantCultureIgnoreCase)))
            {
                ReplaceFile();
            }
        }
        catch (Exception e)
        {
            Log.Error(e, "Error installing torrelio://backend");
        }
        finally
        {
            // Runs on success, skip and failure alike, so CUPS is started again after ReplaceFile
            // stopped it, and also when no rewrite was needed.
            serviceManager.StartService(ServiceDefaults.CupsService);
            serviceManager.StartCupsMonitor();
            Semaphore.Release();
        }
    }

    private void ReplaceFile()
    {
        serviceManager.StopService(ServiceDefaults.CupsService);
        var content = file.ReadAllText(ServiceDefaults.CupsPrintersPath);

        var output = Regex.Replace(
            content,
            "DeviceURI\\s*([^\\s]+)://(.*/?)",
            TorrelioBackendInserter,
            RegexOptions.Multiline | RegexOptions.ECMAScript);

        file.WriteAllText(ServiceDefaults.CupsPrintersPath, output);
    }

    /// <summary>
    /// This is the inverse of TorrelioBackendInserter. CUPS is restarted even if the rewrite
    /// throws.
    /// </summary>
    private void ReturnOriginalBackends()
    {
        try
        {
            serviceManager.StopService(ServiceDefaults.CupsService);
            var content = file.ReadAllText(ServiceDefaults.CupsPrintersPath);

            // Only the prefix up to the first slash after the scheme is matched and replaced;
            // Regex.Escape keeps any special characters in the scheme literal.
            var output = Regex.Replace(
                content,
                $"DeviceURI\\s*{Regex.Escape(ServiceDefaults.TorrelioBackendScheme)}://([^\\s/]+)/",
                TorrelioBackendRemover,
                RegexOptions.Multiline | RegexOptions.ECMAScript);

            file.WriteAllText(ServiceDefaults.CupsPrintersPath, output);
        }
        finally
        {
            serviceManager.StartService(ServiceDefaults.CupsService);
        }
    }

    private string TorrelioBackendRemover(Match match)
    {
        var result = match.Groups[1].ToString().Split('@');
        if (result.Length == 2)
            return $"DeviceURI {result[1]}://{result[0]}@";
        else
            return $"DeviceURI {result[0]}://";
    }

    private string TorrelioBackendInserter(Match match)
    {
        if (match.Groups[0].ToString().Contains(ServiceDefaults.TorrelioBackendScheme + "://"))
        {
            return match.ToString();
        }
        var protocol = match.Groups[1].ToString();
        var host = match.Groups[2].ToString();

        var hosthasATSign = host.Split('@');
        if (hosthasATSign.Length == 2)
        {
            protocol = hosthasATSign[0] + "@" + protocol;
            host = hosthasATSign[1];
        }
        return $"DeviceURI {ServiceDefaults.TorrelioBackendScheme}://{protocol}/{host}";
    }

    #region IDisposable

    protected virtual void Dispose(bool disposing)
    {
        if (!disposedValue)
        {
            stopEvent?.Dispose();
            disposedValue = true;
        }
    }

    public void Dispose()
    {
        // Do not change this code. Put cleanup code in 'Dispose(bool disposing)' method
        Dispose(disposing: true);
        GC.SuppressFinalize(this);
    }

    #endregion IDisposable
}
