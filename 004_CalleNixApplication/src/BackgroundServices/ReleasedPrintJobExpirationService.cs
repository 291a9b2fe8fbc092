/*
 * Periodically asks the released local jobs manager to clean up expired released print jobs. Any
 * error is logged, and the loop then waits the number of minutes set by ReleasedPrintMonitorTime
 * in the current agent settings before the next pass.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Options;
using CalleNix.Domain.Commons;
using CalleNix.Domain.Features.SecurePrint.LocalSecurePrint;
using CalleNix.Domain.Models.Settings;
using Serilog;

namespace CalleNix.Application.BackgroundServices
{
    public class ReleasedPrintJobExpirationService : TorrelioBackgroundService
    {
        private readonly IReleasedLocalJobsManager releasedLocalJobsManager;
        private readonly IOptionsMonitor<AgentSettings> agentSettings;

        public ReleasedPrintJobExpirationService(IReleasedLocalJobsManager releasedLocalJobsManager, IOptionsMonitor<AgentSettings> agentSettings)
        {
            this.releasedLocalJobsManager = releasedLocalJobsManager;
            this.agentSettings = agentSettings;
        }

        protected override async Task ExecuteInternalAsync(CancellationToken cToken)
        {
            while (!cToken.IsCancellationRequested)
            {
                try
                {
                    Log.Debug("Released Print Jobs - Looking for expired jobs");
                    releasedLocalJobsManager.DoCleanup();
                }
                catch (Exception e)
                {
                    Log.Error(e, "Error while looking for Released jobs that expired");
                }

                // Read again on every pass, so a changed interval takes effect after the current
                // wait.
                await Task.Delay(TimeSpan.FromMinutes(agentSettings.CurrentValue.ReleasedPrintMonitorTime), cToken);
            }
            // Reached only when cancellation is seen at the loop check; cancellation during the
            // delay throws past this line.
            Log.Debug("ReleasedPrintJobExpirationService stopped");
        }
    }
}
