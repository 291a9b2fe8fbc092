/*
 * Reacts to spooler job notifications. PauseJob and ResumeJob first ask the job getter for a
 * status. Only when one exists do they open a print server handle and send a pause or resume
 * control through SetJob, releasing the handle in finally. ProcessNewJob waits a delay that
 * depends on the backend, then looks the job up at most three times. It registers the job with the
 * execution tracker so that a second notification for the same job is dropped, and hands the job
 * to the job service. Spooler failures are logged rather than thrown, but a cancellation during
 * the delay ends the method with an exception.
 */
using CalleNix.Domain.Commons.Services;
using CalleNix.Domain.Features.PrintJobCache;
using CalleNix.Domain.Features.PrinterMonitoring.WinSpool;
using CalleNix.Domain.Models;
using Serilog;
using Vanara.PInvoke;
using static Vanara.PInvoke.WinSpool;

namespace CalleNix.Infra.ExternalServices.WinSpool;

public class WinJobNotificationProcessor : IWinJobNotificationProcessor
{
    private readonly IWinJobGetter winJobGetter;
    private readonly IWinJobService winJobService;
    private readonly IJobExecutionTracker jobExecutionTracker;

    public WinJobNotificationProcessor(IWinJobGetter winJobGetter, IWinJobService winJobService, IJobExecutionTracker jobExecutionTracker)
    {
        this.winJobGetter = winJobGetter;
        this.winJobService = winJobService;
        this.jobExecutionTracker = jobExecutionTracker;
    }

    public void PauseJob(uint jobId)
    {
        // A null status means the spooler has no such job, so the method returns before any handle
        // is opened.
        var status = winJobGetter.GetJobStatus(jobId);
        if (status is null)
        {
            Log.Debug("There is no need to pause the print job because it does not exist.");
            return;
        }

        SafeHPRINTER? hPrinter = null;

        try
        {
            var pDefault = new PRINTER_DEFAULTS
            {
                DesiredAccess = ACCESS_MASK.SERVER_ACCESS_ADMINISTER | ACCESS_MASK.SERVER_ACCESS_ENUMERATE,
                pDatatype = null,
                pDevMode = null,
            };

            // A null printer name opens the local print server instead of one printer, so SetJob
            // can address the job by its id alone.
            var result = OpenPrinter((string?)null, out hPrinter, pDefault);

            // OpenPrinter can report success and still hand back an invalid handle, so the result
            // flag and the handle are both checked.
            if (!result || hPrinter == null || hPrinter.IsInvalid)
            {
                Log.Error("Error while starting jobs monitor. Failed to open printer. Error code: {0}", Kernel32.GetLastError());
                return;
            }

            if (!SetJob(hPrinter, jobId, JOB_CONTROL.JOB_CONTROL_PAUSE))
            {
                Log.Error("Error pausing job {0}: {1}", jobId, Kernel32.GetLastError());
            }
        }
        finally
        {
            // The handle is still null if an exception came before OpenPrinter assigned it.
            hPrinter?.Dispose();
        }
    }

    public void ResumeJob(uint jobId)
    {
        var status = winJobGetter.GetJobStatus(jobId);
        if (status is null)
        {
            Log.Debug("There is no need to resume the print job because it does not exist.");
            return;
        }

        SafeHPRINTER? hPrinter = null;

        try
        {
            var pDefault = new PRINTER_DEFAULTS
            {
                DesiredAccess = ACCESS_MASK.SERVER_ACCESS_ADMINISTER | ACCESS_MASK.SERVER_ACCESS_ENUMERATE,
                pDatatype = null,
                pDevMode = null
            };

            var result = OpenPrinter((string?)null, out hPrinter, pDefault);

            if (!result || hPrinter == null || hPrinter.IsInvalid)
            {
                Log.Error("Error while starting jobs monitor. Failed to open printer. Error code: {0}", Kernel32.GetLastError());
                return;
            }

            if (!SetJob(hPrinter, jobId, JOB_CONTROL.JOB_CONTROL_RESUME))
            {
                Log.Error("Error resuming job {0}: {1}", jobId, Kernel32.GetLastError());
            }
        }
        finally
        {
            hPrinter?.Dispose();
        }
    }

    public async Task ProcessNewJob(WinPrintBackendType backend, uint jobId, CancellationToken cToken)
    {
        // This is the wait before each lookup, in milliseconds: 150 for WindowNotify, 80 for
        // PrintProcessor and 100 for any other backend.
        var delayMilliseconds = backend switch
        {
            WinPrintBackendType.WindowNotify => 150,
            WinPrintBackendType.PrintProcessor => 80,
            _ => 100
        };

        const int maxRetries = 3;

        // With WindowNotify, three failed attempts add up to 3 × 150 = 450 ms of waiting before
        // the notification is dropped without a log entry.
        for (int retryCount = 0; retryCount < maxRetries; retryCount++)
        {
            if (cToken.IsCancellationRequested)
            {
                Log.Debug($"Cancellation requested. Stopping processing of JobID = {jobId}");
                break;
            }

            // The delay comes before every lookup, including the first one. Because cToken is
            // passed to Task.Delay, a cancellation during the wait throws out of the method
            // instead of reaching the check above.
            await Task.Delay(delayMilliseconds, cToken);

            // When GetJob returns false, the loop moves straight to the next attempt without
            // logging anything.
            if (winJobGetter.GetJob(jobId, out var job))
            {
                // A lookup that succeeds but returns no job also counts as a failed attempt, and
                // the loop retries.
                if (job is null)
                {
                    Log.Debug($"Print job details not found for JobID = {jobId} on attempt {retryCount + 1}/{maxRetries}. The job might have been deleted or completed before processing.");
                    continue;
                }

                // When TryRegister refuses the job, another notification already owns it, so this
                // one stops without retrying.
                if (!jobExecutionTracker.TryRegister(job))
                {
                    Log.Debug($"This print job is already being processed. JobID = {jobId}");
                    break;
                }

                switch (backend)
                {
                    case WinPrintBackendType.WindowNotify:
                        Log.Information($"Processing new print job notification for JobID = {jobId} from Window Notify backend.");
                        break;
                    case WinPrintBackendType.PrintProcessor:
                        Log.Information($"Processing new print job notification for JobID = {jobId} from Print Processor backend.");
                        break;
                    default:
                        Log.Warning($"Unknown print backend type {backend} for JobID = {jobId}. Proceeding with processing.");
                        break;
                }

                // Print job processor
                await winJobService.ProcessJob(job, cToken);
                // After the job has been handed over once, the loop ends so the job is never
                // processed twice.
                break;
            }
        }
    }
}
