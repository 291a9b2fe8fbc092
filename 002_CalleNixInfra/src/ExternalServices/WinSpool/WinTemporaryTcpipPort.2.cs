/*
 * Wraps the temporary use of a TCP/IP port by a printer, so that disposing the object returns the
 * printer to its previous port. Dispose first switches the printer back to oldPort and then
 * deletes newPort through the native port manager. Any errors are logged and not rethrown. The
 * constructor does not change any port itself.
 */
using CalleNix.Infra.Native.PortManager;
using System;
using Serilog;
using CalleNix.Domain.ExternalServices.WinSpool;

namespace CalleNix.Infra.ExternalServices.WinSpool
{
    public class WinTemporaryTcpipPort: IDisposable
    {
        private readonly IPortManagerNative? portManager = null;
        private readonly IWinPrinterManager? winPrinterManager = null;
        private bool disposedValue = false;
        
        private readonly string printerName;
        private readonly string newPort;
        private readonly string oldPort;


        /// <summary>
        /// All three names must be non-blank, and the constructor throws ArgumentException
        /// otherwise. The two manager references are stored without a null check.
        /// </summary>
        public WinTemporaryTcpipPort(IPortManagerNative portManager, IWinPrinterManager winPrinterManager, string printerName, string newPort, string oldPort)
        {
            if (string.IsNullOrWhiteSpace(printerName))
                throw new ArgumentException("'printerName' cannot be null or whitespace.", nameof(printerName));

            if (string.IsNullOrWhiteSpace(newPort))
                throw new ArgumentException("'newPort' cannot be null or whitespace.", nameof(newPort));

            if (string.IsNullOrWhiteSpace(oldPort))
                throw new ArgumentException("'oldPort' cannot be null or whitespace.", nameof(oldPort));

            this.printerName = printerName;
            this.newPort     = newPort;
            this.oldPort     = oldPort;

            this.portManager = portManager;
            this.winPrinterManager = winPrinterManager;
        }


        /// <summary>
        /// The cleanup runs whether disposing is true or false. Restoring the old port comes before
        /// deleting the new one, because the printer must stop using newPort before it can be
        /// removed.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                try
                {
                    winPrinterManager!.ChangePort(printerName, oldPort);

                    // DeletePrinterPort reports failure by returning false, and that case is
                    // logged as an error.
                    if (portManager!.DeletePrinterPort(newPort))
                        Log.Debug("Temporary TCP/IP port {0} has been removed", newPort);
                    else
                        Log.Error("Failed to remove temporary TCP/IP port {0}", newPort);
                }
                catch (Exception e)
                {
                    Log.Error(e, "Error disposing WinTemporaryTcpIpPort with ip {0} and printer {1}", oldPort, printerName);
                }
                // The flag is set even after a failure, so a second Dispose does not try the
                // cleanup again.
                disposedValue = true;
            }
        }

        public void Dispose()
        {
            Dispose(disposing: true);
            // Dispose already did the cleanup, so the finalizer is suppressed.
            GC.SuppressFinalize(this);
        }
    }
}
