/*
 * Routes each print job to billing. Jobs retained by the releaser are ignored, locally retained
 * jobs are written at once, and all others wait in the cache until ConfirmBilling writes them.
 */
using Microsoft.Extensions.Options;
using CalleNix.Domain.Models;
using CalleNix.Domain.Models.Settings;
using System;

namespace CalleNix.Domain.Features.PrintJobBilling;

public class BillingFeature : IBillingFeature
{
	private readonly IBillingCache billingCache;
	private readonly IBillingWriter billingWriter;
	private readonly IOptionsMonitor<AgentSettings> agentSettings;
	private readonly object mutex = new();

    public BillingFeature(IBillingCache billingCache, IBillingWriter billingWriter, IOptionsMonitor<AgentSettings> agentSettings)
	{
        this.billingWriter = billingWriter;
        this.agentSettings = agentSettings;
        this.billingCache = billingCache;
    }

	public void DoBilling(PrintJob printJob)
	{
		if (printJob.SecurePrint.IsRetainedByReleaser)
		{
			return;
		}

		if (printJob.SecurePrint.IsRetainedLocally)
		{
			billingWriter.WriteBilling(printJob);
		} else
		{
			lock (mutex)
				billingCache.Save(printJob);
		}
	}

	public bool ConfirmBilling(string jobId)
	{
		// Lookup and removal share this lock, so two concurrent confirmations of one id cannot
		// both write a billing.
		lock (mutex)
		{
			var job = billingCache.GetCache(jobId);
			if (job is null)
				return false;

			billingCache.Remove(job.JobId);

			// The job is already out of the cache here, so skipping the write still reports
			// success.
			if (agentSettings.CurrentValue.DisableLogicAccounting && job.Policies.CancellationId == 0)
				return true;

			// Restamped so that the written file name carries the confirmation time.
			job.TimeAtProcessing = DateTime.Now;
			billingWriter.WriteBilling(job);
		}

		return true;
	}
}
