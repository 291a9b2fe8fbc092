/*
 * Runs one printer-monitoring pass. It enumerates local printers, lets the USB monitor act on the
 * list, fills in network printer details and looks for remote servers. It then updates the
 * printers cache and persists the list. The static semaphore is shared by all instances and is
 * tried without waiting, so a pass that starts while another is running returns at once instead of
 * queuing. An exception from any step is logged and ends the pass, so later steps, including the
 * cache update, do not run.
 */
using CalleNix.Domain.Commons;
using CalleNix.Domain.Features.UsbMonitor;

namespace CalleNix.Domain.Features.PrinterMonitoring
{
    public class PrinterMonitoringFeature : IPrinterMonitoringFeature
    {
        private readonly IPrinterLister printerLister;
        private readonly IPrintersCache printersCache;
        private readonly INetworkPrinterDataCollector printerDataLoader;
        private readonly IUsbMonitorFeature usbMonitorFeature;
        private readonly IRemoteServerManager remoteServerHelper;
        private readonly static SemaphoreSlim semaphore = new (1, 1);

        public PrinterMonitoringFeature(IPrinterLister printerLister,
                                        IPrintersCache printersCache,
                                        INetworkPrinterDataCollector printerDataLoader,
                                        IUsbMonitorFeature usbMonitorFeature,
                                        IRemoteServerManager remoteServerHelper)
        {
            this.printersCache = printersCache;
            this.printerDataLoader = printerDataLoader;
            this.usbMonitorFeature = usbMonitorFeature;
            this.remoteServerHelper = remoteServerHelper;
            this.printerLister = printerLister;
        }

        public async Task ExecuteFeature(bool forceLoadNetworkPrinter, CancellationToken cToken)
        {
            // A timeout of 0 returns false at once if the semaphore is busy. A cancelled token
            // throws here, before the try, so nothing is acquired and nothing is released.
            if (!await semaphore.WaitAsync(0, cToken))
            {
                return;
            }

            try
            {
                Serilog.Log.Debug("Updating printer list");
                var printerList = await printerLister.EnumerateLocalPrinters(cToken);
                await usbMonitorFeature.ExecuteFeature(printerList, cToken);
                await printerDataLoader.CollectData(printerList, forceLoadNetworkPrinter, cToken);
                remoteServerHelper.FindRemoteServers(printerList, cToken);
                printersCache.Update(printerList);
                printersCache.PersistList(printerList);
            }
            catch (Exception e)
            {
                Serilog.Log.Error(e, "Error while monitoring printers");
            }
            finally
            {
                semaphore.Release();
            }
        }
    }
}
