/*
 * Every minute asks the virtual queues silent install component to load its silent install file,
 * logging failures and polling again.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using CalleNix.Domain.Commons;
using CalleNix.Domain.Features.VirtualQueues;
using Serilog;

namespace CalleNix.Application.BackgroundServices
{
    public class SilentInstallService : TorrelioBackgroundService
    {
        private readonly IVirtualQueuesSilentInstall virtualQueuesSilentInstall;

        public SilentInstallService(IVirtualQueuesSilentInstall virtualQueuesSilentInstall)
        {
            this.virtualQueuesSilentInstall = virtualQueuesSilentInstall;
        }

        protected override async Task ExecuteInternalAsync(CancellationToken cToken)
        {
            while (!cToken.IsCancellationRequested)
            {
                // An exception while loading is logged and the loop keeps polling.
                try
                {
                    await virtualQueuesSilentInstall.LoadFromSilentInstallFile(cToken);
                }
                catch (Exception ex) when (!cToken.IsCancellationRequested)
                {
                    Log.Error(ex, "Silent install file could not be loaded");
                }
                // The one-minute wait follows each attempt, whether it succeeded or not.
                await Task.Delay(TimeSpan.FromMinutes(1), cToken);
            }
            Log.Debug("SilentInstallService stopped");
        }
    }
}
