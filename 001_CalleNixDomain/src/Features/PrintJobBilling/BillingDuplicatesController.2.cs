/*
 * Treats a job id as a duplicate when it was recently processed, or when its cached billing was
 * processed no more than 60 seconds ago; an id that is not cached is not a duplicate.
 */
using CalleNix.Domain.Features.JobProcessing;
using CalleNix.Domain.Models;
using System;

namespace CalleNix.Domain.Features.PrintJobBilling;

public class BillingDuplicatesController(IBillingCache billingCache, IRecentlyProcessedJobs recentlyProcessedJobs) : IBillingDuplicatesController
{
	private readonly IBillingCache billingCache = billingCache;
	private readonly IRecentlyProcessedJobs recentlyProcessedJobs = recentlyProcessedJobs;

	public bool IsDuplicated(string jobId)
	{
		if (recentlyProcessedJobs.IsRecentlyProcessed(jobId))
		{
			return true;
		}

		PrintJob job;
		if ((job = billingCache.GetCache(jobId)) is null)
			return false;

		// A job cached 45 seconds ago gives true; one cached 61 seconds ago gives false.
		return DateTime.Now.ToLocalTime().Subtract(job.TimeAtProcessing).TotalSeconds <= 60;
	}
}
