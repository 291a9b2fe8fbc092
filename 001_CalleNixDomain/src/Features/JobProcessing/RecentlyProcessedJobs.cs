/*
 * Tracks job ids with the time they were last added and treats an id as recently processed for
 * five minutes. Every member locks the same dictionary, so calls from different threads do not
 * interleave.
 */
namespace CalleNix.Domain.Features.JobProcessing
{
    /// <summary>
    /// Thread-safe cache for processed JobIds
    /// </summary>
    public class RecentlyProcessedJobs : IRecentlyProcessedJobs
    {
        private readonly Dictionary<string, DateTime> jobs = new Dictionary<string, DateTime>();

        public void AddJob(string jobId)
        {
            lock (jobs)
            {
                // Indexer assignment overwrites an existing id, which restarts its five-minute
                // window.
                jobs[jobId] = DateTime.Now;
            }
        }

        public void DoCleanup()
        {
            lock (jobs)
            {
                Serilog.Log.Debug("There is a total of {0} entities in the RecentlyProcessedJobs cache", jobs.Count);
                // Entries five or more minutes old are first copied into a list, because removing
                // from the dictionary while enumerating it would throw.
                var remove = jobs.Where(c => DateTime.Now.Subtract(c.Value).TotalMinutes >= 5).ToList();

                if (remove == null)
                {
                    return;
                }

                foreach (var item in remove)
                {
                    jobs.Remove(item.Key);
                }
                Serilog.Log.Debug("A total of {0} entries have been removed from the RecentlyProcessedJobs cache. Items remaining: {1}", remove.Count, jobs.Count);
            }
        }

        public bool IsRecentlyProcessed(string jobId)
        {
            lock (jobs)
            {
                // An unknown id gets DateTime.MinValue, so the elapsed span is huge and the result
                // is false. An id added three minutes ago gives 3 < 5, so the result is true.
                var date = jobs.GetValueOrDefault(jobId, DateTime.MinValue);
                var now = DateTime.Now;
                TimeSpan subtract = now.Subtract(date);
                return subtract.TotalMinutes < 5;
            }
        }

        public void RemoveJob(string jobId)
        {
            lock (jobs)
            {
                jobs.Remove(jobId);
            }
        }
    }
}
