/*
 * Runs a job-processing delegate inside a prepared job context: it opens the job log, lets the
 * builder enrich the PrintJob in a fixed order, then awaits the delegate. Any exception from setup
 * or the delegate is logged and leaves the result at JobResult.Error, and cleanup runs in every
 * case.
 */
using CalleNix.Domain.Features.Loggers;
using CalleNix.Domain.Features.SessionMemory;
using CalleNix.Domain.Models;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace CalleNix.Domain.Commons.Contexts;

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
        var result = JobResult.Error;

        try
        {
            logHelper.SetupJobLog(printJob.JobId);

            // Order matters: PrinterInfo must exist before the remote server step, and legacy
            // PopUps are only created when WithPopUps found none.
            builder.WithPrinterInfo(printJob);
            builder.WithRemoteServerSupport(printJob, cToken);
            await builder.WithPublicRemotePrintingSupport(printJob, cToken, msBetweenAttemps: 3000, attemps: 5);
            builder.WithLocalSecurePrintSupport(printJob);
            await builder.WithPopUps(printJob);
            builder.WithAdvancedSettings(printJob, cToken);
            builder.WithLegacySupport(printJob);

            result = await method();
        }
        catch (Exception e)
        {
            JobContext.Logger.Error(e, "Error while processing job");
        }
        finally
        {
            this.Cleanup(printJob, result);
        }

        return result;
    }

    private void Cleanup(PrintJob job, JobResult result)
    {
        // The session memory cache is kept for OfflinePrinter results and otherwise removed when
        // enabled; the job log is always closed.
        var canCleanup = result != JobResult.OfflinePrinter;
        if (canCleanup && job.SessionMemory.Enabled)
        {
            sessionMemoryCache.RemoveCache(job);
        }

        logHelper.CloseJobLog();
    }
}
