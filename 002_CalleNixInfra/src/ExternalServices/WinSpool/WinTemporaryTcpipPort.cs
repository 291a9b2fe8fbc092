/*
 * Holds a printer's original and temporary port names so that disposal puts the printer back on
 * the original port and deletes the temporary TCP/IP port. The constructor only validates and
 * stores the names; it does not switch the printer to the temporary port. Cleanup runs at most
 * once, guarded by disposedValue.
 */
using CalleNix.Domain.Commons;
using CalleNix.Infra.Native.PortManager;
using Serilog;

namespace CalleNix.Infra.ExternalServices.WinSpool;

public class WinTemporaryTcpipPort : IDisposable
{
    private readonly string printerName;
    private readonly string newPort;
    private readonly string oldPort;

    private readonly IPortManagerNative portManager;
    private readonly IWinPrinterManager winPrinterManager;
    private bool disposedValue;

    public WinTemporaryTcpipPort(IPortManagerNative portManager, IWinPrinterManager winPrinterManager, string printerName, string newPort, string oldPort)
    {
        // All three names must be non-blank; a blank name throws ArgumentException naming that
        // parameter.
        if (string.IsNullOrWhiteSpace(printerName)) throw new ArgumentException($"'{nameof(printerName)}' cannot be null or whitespace.", nameof(printerName));
        if (string.IsNullOrWhiteSpace(newPort)) throw new ArgumentException($"'{nameof(newPort)}' cannot be null or whitespace.", nameof(newPort));
        if (string.IsNullOrWhiteSpace(oldPort)) throw new ArgumentException($"'{nameof(oldPort)}' cannot be null or whitespace.", nameof(oldPort));
        this.printerName = printerName;
        this.newPort = newPort;
        this.oldPort = oldPort;
        this.portManager = portManager;
        this.winPrinterManager = winPrinterManager;
    }

    protected virtual void Dispose(bool disposing)
    {
        // Cleanup ignores the disposing flag. The printer is moved back to oldPort before newPort
        // is deleted. A failed deletion is only logged, and disposedValue is still set, so a later
        // Dispose does not retry.
        if (!disposedValue)
        {
            // Restore old port
            winPrinterManager.ChangePort(printerName, oldPort);

            // Remove temporary TCP/IP port
            if (portManager.DeletePrinterPort(newPort))
            {
                Log.Debug("Temporary TCP/IP port {0} has been removed", newPort);
            }
            else
            {
                Log.Error("Failed to remove temporary TCP/IP port {0}", newPort);
            }

            disposedValue = true;
        }
    }

    public void Dispose()
    {
        // Do not change this code. Put cleanup code in 'Dispose(bool disposing)' method
        Dispose(disposing: true);
        GC.SuppressFinalize(this);
    }
}
