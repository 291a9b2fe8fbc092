/*
 * Every five minutes asks the job execution tracker to drop entries older than thirty minutes, so
 * an entry lives between thirty and about thirty-five minutes; a failed clear is logged and the
 * loop goes on.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using CalleNix.Domain.Commons;
using CalleNix.Domain.Features.PrintJobCache;
using Serilog;

namespace CalleNix.Application.BackgroundServices
{
    public class JobExecutionTrackerGC : TorrelioBackgroundService
    {
        private readonly IJobExecutionTracker jobExecutionTracker;

        public JobExecutionTrackerGC(IJobExecutionTracker jobExecutionTracker)
        {
            this.jobExecutionTracker = jobExecutionTracker;
        }

        protected override async Task ExecuteInternalAsync(CancellationToken cToken)
        {
            while (!cToken.IsCancellationRequested)
            {
                try
                {
                    jobExecutionTracker.ClearOlderThan(TimeSpan.FromMinutes(30));
                }
                catch (Exception e)
                {
                    Log.Error(e, "An error occurred while clearing expired entries from JobExecutionTracker.");
                }
                
                // Cancellation during the wait throws out of the method instead of reaching the
                // loop check.
                await Task.Delay(TimeSpan.FromMinutes(5), cToken);
            }
        }
    }
}
