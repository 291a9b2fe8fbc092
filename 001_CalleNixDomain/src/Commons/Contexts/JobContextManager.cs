/*
 * Runs a job's processing delegate inside a prepared context. It opens a per-job log, applies
 * every builder step in a fixed order, awaits the delegate and then cleans up in a finally block.
 * Any exception from setup or from the delegate is logged and yields JobResult.Error instead of
 * propagating.
 */
using CalleNix.Domain.Features.Loggers;
using CalleNix.Domain.Features.SessionMemory;
using CalleNix.Domain.Models;

namespace CalleNix.Domain.Commons.Contexts
{
    public class JobContextManager : IJobContextManager
    {
        private readonly IJobContextBuilder builder;
        private readonly ISessionMemoryCache sessionMemoryCache;
        private readonly ILogHelper logHelper;

        public JobContextManager(IJobContextBuilder builder,
                                ISessionMemoryCache sessionMemoryCache,
                                ILogHelper logHelper)
        {
            this.builder = builder;
            this.sessionMemoryCache = sessionMemoryCache;
            this.logHelper = logHelper;
        }

        public async Task<JobResult> RunOnJobContext(PrintJob printJob, Func<Task<JobResult>> method, CancellationToken cToken)
        {
            // Starts as Error, so a failure in any builder step, or a cancellation, reports Error
            // and clears session memory in cleanup.
            JobResult result = JobResult.Error;

            try
            {
                logHelper.SetupJobLog(printJob.JobId);

                // Printer info must come first, because the remote server step reads
                // printJob.PrinterInfo.
                builder.WithPrinterInfo(printJob);
                builder.WithRemoteServerSupport(printJob, cToken);
                builder.WithContingencyRedirection(printJob);
                builder.WithPopUps(printJob);
                builder.WithAdvancedSettings(printJob, cToken);
                
                result = await method();
            }
            catch (Exception e)
            {
                JobContext.Logger.Error(e, "Error while processing job");
            }
            finally
            {
                Cleanup(printJob, result);
            }

            return result;
        }

        /// <summary>
        /// Session memory cache is removed for every non-Success result, e.g. Blocked or
        /// UserCanceled. The job log is closed in all cases.
        /// </summary>
        private void Cleanup(PrintJob job, JobResult result)
        {
            if(result != JobResult.Success && job.SessionMemory.Enabled)
                sessionMemoryCache.RemoveCache(job);
            logHelper.CloseJobLog();
        }
    }
}
