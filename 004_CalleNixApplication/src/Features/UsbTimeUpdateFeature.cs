/*
 * Every minute, asks the USB monitor whether an inventory is due and, if so, runs printer
 * monitoring with false as its first argument. CanExecute only reads state, so it keeps returning
 * true each minute until the USB monitor's ExecuteFeature updates lastSync.
 */
using CalleNix.Domain.Commons;
using CalleNix.Domain.Features.PrinterMonitoring;
using CalleNix.Domain.Features.UsbMonitor;

namespace CalleNix.Application.Features
{
    public class UsbTimeUpdateFeature : TorrelioBackgroundService
    {
        private readonly IPrinterMonitoringFeature printerMonitoringFeature;
        private readonly IUsbMonitorFeature usbMonitorFeature;

        public UsbTimeUpdateFeature(IPrinterMonitoringFeature printerMonitoringFeature,
            IUsbMonitorFeature usbMonitorFeature)
        {
            this.usbMonitorFeature = usbMonitorFeature;
            this.printerMonitoringFeature = printerMonitoringFeature;
        }

        protected override async Task ExecuteInternalAsync(CancellationToken cToken)
        {
            while (!cToken.IsCancellationRequested)
            {
                if (await usbMonitorFeature.CanExecute(cToken))
                    await printerMonitoringFeature.ExecuteFeature(false, cToken);

                await Task.Delay(TimeSpan.FromMinutes(1), cToken);
            }
        }
    }
}
