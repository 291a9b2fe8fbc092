/*
 * Decides whether a job ID counts as a duplicate. It is a duplicate if the recently-processed
 * check reports it, or if the billing cache holds the job and its TimeAtProcessing is no more than
 * 60 seconds old.
 */
using CalleNix.Domain.Commons;
using CalleNix.Domain.Features.JobProcessing;
using CalleNix.Domain.Models;

namespace CalleNix.Domain.Features.PrintJobBilling
{
    public class BillingDuplicatesController : IBillingDuplicatesController
    {
        private readonly IBillingCache billingCache;
        private readonly IRecentlyProcessedJobs recentlyProcessedJobs;

        public BillingDuplicatesController(IBillingCache billingCache, IRecentlyProcessedJobs recentlyProcessedJobs)
        {
            this.billingCache = billingCache;
            this.recentlyProcessedJobs = recentlyProcessedJobs;
        }

        public bool IsDuplicated(string jobId)
        {
            if (recentlyProcessedJobs.IsRecentlyProcessed(jobId))
            {
                return true;
            }

            PrintJob? cache = billingCache.GetCache(jobId);
            if (cache == null)
            {
                return false;
            }

            // Example: a job cached 45 seconds ago gives 45 and is a duplicate. One cached 90
            // seconds ago is not, even though it is still in the cache.
            TimeSpan dif = DateTime.Now.ToLocalTime().Subtract(cache.TimeAtProcessing);
            return dif.TotalSeconds <= 60;
        }
    }
}
