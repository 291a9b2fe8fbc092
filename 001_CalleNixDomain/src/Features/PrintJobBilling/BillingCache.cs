using CalleNix.Domain.Features.Quotas;
using CalleNix.Domain.Models;
using Serilog;

namespace CalleNix.Domain.Features.PrintJobBilling
{
    /// <summary>
    /// Holds jobs awaiting confirmation, keyed by job id, with every access under one lock. Saving
    /// the same id again replaces the earlier entry.
    /// </summary>
    public class BillingCache : IBillingCache
    {
        private readonly IReversalQuotas reversalQuotas;
        private readonly object mutex = new ();

        private readonly Dictionary<string, PrintJob> cache = [];

        public BillingCache(IReversalQuotas reversalQuotas)
        {
            this.reversalQuotas = reversalQuotas;
        }

        /// <summary>
        /// Get a job from the cache by its job ID.
        /// </summary>
        /// <param name="jobId">The ID of the job to get.</param>
        /// <returns>The job with the given ID, or null if no such job exists.</returns>
        public PrintJob? GetCache(string jobId)
        {
            lock (mutex)
            {
                return cache.GetValueOrDefault(jobId, null);
            }
        }

        /// <summary>
        /// Save a print job to the cache.
        /// </summary>
        /// <param name="billing">The print job to save.</param>
        public void Save(PrintJob billing)
        {
            lock (mutex)
            {
                cache[billing.JobId] = billing;
            }
        }

        /// <summary>
        /// Remove a print job from the cache by its job ID.
        /// </summary>
        /// <param name="jobId">The ID of the job to remove.</param>
        public void Remove(string jobId)
        {
            lock (mutex)
            {
                cache.Remove(jobId);
            }
        }

        /// <summary>
        /// Cleans up the cache by removing entries that have been added more than 60 minutes ago.
        /// </summary>
        /// <remarks>
        /// This method is used to ensure that the cache does not grow indefinitely and to remove
        /// entries that are no longer needed.
        /// </remarks>
        public void DoCleanup()
        {
            lock (mutex)
            {
                // Log the initial count of items.
                Log.Debug("There is a total of {0} entities in the Billing cache", cache.Count);

                // Entries whose TimeAtProcessing is at least 60 minutes before local now expire.
                // The list is a snapshot, so removing entries inside the loop does not alter what
                // is being enumerated.
                var expirejobs = cache.Where(c => c.Value != null && DateTime.Now.Subtract(c.Value.TimeAtProcessing).TotalMinutes >= 60).ToList();
                if (expirejobs == null)
                {
                    return;     // No cache to remove
                }
                foreach (var printjob in expirejobs)
                {
                    Log.Information("Printjob {0} has not been printed and has expired. Returning quotas", printjob.Key);
                    if (printjob.Value != null)
                    {
                        // Zero printed pages marks the whole job as unprinted, so all of its
                        // debited quota is returned.
                        reversalQuotas.ReturnQuotas(0, printjob.Value, cToken: default);
                    }

                    // The entry is removed whether or not a quota return was attempted.
                    cache.Remove(printjob.Key);
                }
                Log.Debug("A total of {0} entries have been removed from the Billing cache. Items remaining: {1}", expirejobs.Count, cache.Count);
            }
        }
    }
}
