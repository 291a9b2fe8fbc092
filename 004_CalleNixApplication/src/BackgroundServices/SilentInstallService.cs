using System;
using System.Threading;
using System.Threading.Tasks;
using CalleNix.Domain.Commons;
using CalleNix.Domain.Features.VirtualQueues;
using Serilog;

namespace CalleNix.Application.BackgroundServices
{
    /// <summary>
    /// Polls the silent install queue file once a minute.
    /// </summary>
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
                // There is no try/catch here, so an exception ends this loop.
                await virtualQueuesSilentInstall.LoadFromSilentInstallFile(cToken);
                await Task.Delay(TimeSpan.FromMinutes(1), cToken);
            }
            Log.Debug("SilentInstallService stopped");
        }
    }
}
