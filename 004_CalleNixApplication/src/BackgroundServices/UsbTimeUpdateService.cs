using System;
using System.Threading;
using System.Threading.Tasks;
using CalleNix.Domain.Commons;
using CalleNix.Domain.Features.UsbMonitor;
using Serilog;

namespace CalleNix.Application.BackgroundServices
{
    /// <summary>
    /// Runs USB monitoring every minute, after an initial one minute delay at startup.
    /// </summary>
    public class UsbTimeUpdateService : TorrelioBackgroundService
    {
        private readonly IUsbMonitorFeature usbMonitorFeature;

        public UsbTimeUpdateService(IUsbMonitorFeature usbMonitorFeature)
        {
            this.usbMonitorFeature = usbMonitorFeature;
        }

        protected override async Task ExecuteInternalAsync(CancellationToken cToken)
        {
            await Task.Delay(TimeSpan.FromMinutes(1), cToken);
            while (!cToken.IsCancellationRequested)
            {
                // The feature checks CanExecute itself, which marks a new printer as synced, so it is
                // not asked here first. When it cannot run, that minute is skipped and it is checked
                // again on the next pass.
                await usbMonitorFeature.ExecuteFeature(cToken);
                await Task.Delay(TimeSpan.FromMinutes(1), cToken);
            }
            Log.Debug("UsbTimeUpdateService stopped");
        }
    }
}
