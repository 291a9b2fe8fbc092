/*
 * Copies a captured job's spool file to another printer as a raw document. It opens the target
 * printer and starts a raw document titled with the job title. It then gives the new spooler job
 * the original machine and user names, writes the whole file as a single page, closes the document
 * and records the new job id with the contingency manager. The docStarted flag covers the span
 * between StartDocPrinter and EndDocPrinter, and an early return or exception inside that span
 * aborts the partial job in finally. RedirectJobByAddress first resolves a printer name from a
 * network address through the printers cache.
 */
using CalleNix.Domain.Commons;
using CalleNix.Domain.Commons.Contexts;
using CalleNix.Domain.Features.Contingency;
using CalleNix.Domain.Features.PrinterMonitoring;
using CalleNix.Domain.Models;
using Vanara.PInvoke;
using static Vanara.PInvoke.WinSpool;

namespace CalleNix.Infra.ExternalServices.WinSpool;

public class WinJobRedirector : IJobRedirector
{
    private readonly IContingencyJobsManager contingencyJobsManager;
    private readonly IPrintersCache printersCache;

    public WinJobRedirector(IContingencyJobsManager contingencyJobsManager, IPrintersCache printersCache)
    {
        this.contingencyJobsManager = contingencyJobsManager;
        this.printersCache = printersCache;
    }

    public void RedirectJob(PrintJob job, string printerName)
    {
        SafeHPRINTER? hPrinter = null;
        var docStarted = false;

        try
        {
            // Administer access is requested together with use access because the new job's
            // details are rewritten through SetJob below.
            var pDefault = new PRINTER_DEFAULTS
            {
                DesiredAccess = ACCESS_MASK.PRINTER_ACCESS_ADMINISTER | ACCESS_MASK.PRINTER_ACCESS_USE,
                pDatatype = null,
                pDevMode = null
            };

            var result = OpenPrinter(printerName, out hPrinter, pDefault);

            if (!result)
            {
                var errorCode = Kernel32.GetLastError();
                JobContext.Logger.Error("Failed to open printer {0}: {1}", printerName, errorCode.FormatMessage());
                return;

            }

            DOC_INFO_1 dInfo = new()
            {
                pDatatype = PrintJob.WINPRINTER_RAW_DATATYPE,
                pDocName = job.JobTitle,
                pOutputFile = null
            };

            // StartDocPrinter returns the new spooler job id, and 0 means it failed. That return
            // happens before docStarted is set, so nothing is aborted.
            uint cJobID = StartDocPrinter(hPrinter, 1, ref dInfo);

            if (cJobID == 0)
            {
                var errorCode = Kernel32.GetLastError();
                JobContext.Logger.Error("Error on StartDocPrinter: {0}", errorCode.FormatMessage());
                return;
            }

            docStarted = true;

            // The job record of the newly started document is read back so that only its machine
            // and user names change.
            JOB_INFO_1 jobInfo = GetJob<JOB_INFO_1>(hPrinter, cJobID);
            jobInfo.pMachineName = job.OriginatingHost;
            jobInfo.pUserName = job.UserName;

            // A failure here returns while docStarted is still true, so finally aborts the
            // half-made job.
            if (!SetJob(hPrinter, cJobID, ref jobInfo, 0))
            {
                var errorCode = Kernel32.GetLastError();
                JobContext.Logger.Error("Error on SetJob: {0}", errorCode.FormatMessage());
                return;
            }

            // The file is read only after the job exists, so a missing spool file throws and
            // the started document is aborted.
            var buffer = File.ReadAllBytes(job.GetSPLFileName());

            if (!StartPagePrinter(hPrinter))
            {
                var errorCode = Kernel32.GetLastError();
                JobContext.Logger.Error("Error on StartPagePrinter: {0}", errorCode.FormatMessage());
                return;
            }

            // The whole spool file goes out in one write, and the count of bytes written is
            // discarded.
            if (!WritePrinter(hPrinter, buffer, buffer.Length, out _))
            {
                var errorCode = Kernel32.GetLastError();
                JobContext.Logger.Error("Error on WritePrinter: {0}", errorCode.FormatMessage());
                return;
            }

            if (!EndPagePrinter(hPrinter))
            {
                var errorCode = Kernel32.GetLastError();
                JobContext.Logger.Error("Error on EndPagePrinter: {0}", errorCode.FormatMessage());
                return;
            }

            if (!EndDocPrinter(hPrinter))
            {
                var errorCode = Kernel32.GetLastError();
                JobContext.Logger.Error("Error on EndDocPrinter: {0}", errorCode.FormatMessage());
                return;
            }

            // The flag is cleared before the job is recorded so that finally does not abort a
            // finished document. The contingency manager only ever sees jobs that completed every
            // step.
            docStarted = false;
            contingencyJobsManager.AddRedirectJob(cJobID.ToString(), job);
        }
        finally
        {
            if (docStarted)
            {
                // The handle cannot be null here, because docStarted is only set after OpenPrinter
                // succeeded and StartDocPrinter returned an id.
                AbortPrinter(hPrinter!);
            }
            hPrinter?.Dispose();
        }
    }


    public bool RedirectJobByAddress(PrintJob job, string printerAddress)
    {
        if (printersCache.GetByAddress(printerAddress, out var redirectPrinter))
        {
            // The method returns true as soon as a printer is found. RedirectJob reports its own
            // failures only in the log.
            RedirectJob(job, redirectPrinter.PrinterName);
            return true;
        }

        JobContext.Logger.Error("No printer found with address {0} to redirect job {1}", printerAddress, job.JobId);
        return false;
    }
}
