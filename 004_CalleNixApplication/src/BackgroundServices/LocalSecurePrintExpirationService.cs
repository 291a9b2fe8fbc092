/*
 * Periodically expires locally retained secure print jobs: each pass reads the billing records
 * from the local secure print billing folder and hands the whole list to the expired jobs helper,
 * which decides what has expired. Any error from either step is logged, and the loop then waits
 * for the next pass.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Options;
using CalleNix.Domain.Commons;
using CalleNix.Domain.Defaults;
using CalleNix.Domain.Features.PrintJobBilling;
using CalleNix.Domain.Features.SecurePrint.LocalSecurePrint;
using CalleNix.Domain.Models.Settings;
using Serilog;

namespace CalleNix.Application.BackgroundServices
{
    public class LocalSecurePrintExpirationService : TorrelioBackgroundService
    {
        private readonly IBillingLister billingLister;
        private readonly IExpiredJobsHelper expiredJobsHelper;
        private readonly IOptionsMonitor<AgentSettings> agentSettings;

        public LocalSecurePrintExpirationService(IBillingLister billingLister, IExpiredJobsHelper expiredJobsHelper, IOptionsMonitor<AgentSettings> agentSettings)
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
                    List<string> unparsedFile = new();
                    var allJobs = billingLister.GetBillings(ServiceDefaults.LocalSecurePrintBillingFolder, out unparsedFile);
                    await expiredJobsHelper.ExpireOldRetainedJobsAsync(allJobs, cToken);
                }
                catch (Exception e)
                {
                    Log.Error(e, "Error while looking for locally retained jobs that expired");
                }

                // The interval is read in minutes from the current agent settings on every pass,
                // so a changed value applies after the current wait; 0 makes passes run back to
                // back, and a negative value makes Task.Delay throw, ending the loop.
                await Task.Delay(TimeSpan.FromMinutes(agentSettings.CurrentValue.SecurePrintMonitorTime), cToken);
            }
            Log.Debug("LocalSecurePrintExpirationService stopped");
        }
    }
}
