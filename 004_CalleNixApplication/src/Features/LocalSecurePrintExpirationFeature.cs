/*
 * Periodically reads the billing entries in the local secure print billing folder, expires old
 * retained jobs and removes orphaned temp files. Both cleanups use the same list, read once per
 * pass. The loop runs until cancellation and waits SecurePrintMonitorTime minutes between passes.
 */
using Microsoft.Extensions.Options;
using CalleNix.Domain.Commons;
using CalleNix.Domain.Features.PrintJobBilling;
using CalleNix.Domain.Features.SecurePrint;
using CalleNix.Domain.Models.Settings;
using Serilog;

namespace CalleNix.Application.Features
{
    /// <summary>
    /// Cleans up old retained jobs
    /// </summary>
    public class LocalSecurePrintExpirationFeature : TorrelioBackgroundService
    {
        private readonly IBillingLister billingLister;
        private readonly IExpiredJobsHelper expiredJobsHelper;
        private readonly IOptionsMonitor<AgentSettings> agentSettings;

        public LocalSecurePrintExpirationFeature(IBillingLister billingLister,
            IExpiredJobsHelper expiredJobsHelper,
            IOptionsMonitor<AgentSettings> agentSettings)
        {
            this.expiredJobsHelper = expiredJobsHelper;
            this.agentSettings = agentSettings;
            this.billingLister = billingLister;
        }

        protected override async Task ExecuteInternalAsync(CancellationToken cToken)
        {
            while (!cToken.IsCancellationRequested)
            {
                try
                {
                    Log.Debug("Local secure print - Looking for expired jobs");
                    // The list is read once and passed to both helper calls, so both steps of a
                    // pass work from the same snapshot.
                    var unFilteredBilling = billingLister.GetBillings(Domain.Defaults.ServiceDefaults.LocalSecurePrintBillingFolder);

                    expiredJobsHelper.ExpireOldRetainedJobs(unFilteredBilling);

                    expiredJobsHelper.RemoveOrphanedTempFiles(unFilteredBilling);
                }
                catch (Exception ex)
                {
                    // A failure in any step is logged by message only and the loop goes on, so a
                    // failing pass is retried after the normal wait.
                    Log.Error("Error while looking for locally retained jobs that expired: {0}", ex.Message);
                }

                // The interval is read from CurrentValue on every pass, so a settings change
                // applies to the next wait; cancelling the token during the delay makes Task.Delay
                // throw, which ends the loop.
                await Task.Delay(TimeSpan.FromMinutes((double)agentSettings.CurrentValue.SecurePrintMonitorTime), cToken);
            }
        }
    }
}
