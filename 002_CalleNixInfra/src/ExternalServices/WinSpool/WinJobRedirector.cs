/*
 * Re-submits a stored job to another printer. It opens that printer, starts a RAW document titled
 * with the job's title, copies the original machine and user names onto the new job, and writes
 * the whole file named by GetSPLFileName as one page before ending the document. A failed step
 * after the document starts is logged and the new job aborted. Only a fully written job is
 * recorded with the contingency jobs manager, under its new id.
 */
using CalleNix.Domain.Commons;
using CalleNix.Domain.Commons.Contexts;
using CalleNix.Domain.Features.Contingency;
using CalleNix.Domain.Models;
using System.IO;
using Vanara.PInvoke;
using static Vanara.PInvoke.WinSpool;

namespace CalleNix.Infra.ExternalServices.WinSpool
{
    public class WinJobRedirector : IJobRedirector
    {

        private readonly IContingencyJobsManager contingencyJobsManager;

        public WinJobRedirector(IContingencyJobsManager contingencyJobsManager)
        {
            this.contingencyJobsManager = contingencyJobsManager;
        }

        /// <summary>
        /// Redirects the job to the specified printer.
        /// </summary>
        /// <param name="job">The job.</param>
        /// <param name="redirectPrinter">The printer to redirect the job to.</param>
        public void RedirectJob(PrintJob job, string redirectPrinter)
        {
            // Open the printer with the specified parameters
            PRINTER_DEFAULTS printerDefaults = new PRINTER_DEFAULTS
            {
                DesiredAccess = ACCESS_MASK.PRINTER_ACCESS_USE | ACCESS_MASK.PRINTER_ACCESS_ADMINISTER,
                pDatatype = null,
                pDevMode = null
            };
            // The handle goes into a using declaration before the success check, so it is released
            // on every return path, including a failed open.
            bool isOpen = OpenPrinter(redirectPrinter, out SafeHPRINTER openedPrinter, printerDefaults);
            using SafeHPRINTER hPrinter = openedPrinter;
            if (!isOpen)
            {
                Win32Error er = Kernel32.GetLastError();
                JobContext.Logger.Error("Failed to open printer {0}: {1}", redirectPrinter, er.FormatMessage());
                return;
            }

            // Start the document printing
            DOC_INFO_1 di1 = new DOC_INFO_1
            {
                pDatatype = "RAW",
                pDocName = job.JobTitle,
                pOutputFile = null
            };
            // Level 1 matches the DOC_INFO_1 passed in; StartDocPrinter returns the new job's id,
            // or 0 on failure.
            const uint level = 1;
            var jobId = StartDocPrinter(hPrinter, level, ref di1);
            if (jobId is 0)
            {
                Win32Error er = Kernel32.GetLastError();
                JobContext.Logger.Error("Error on StartDocPrinter: {0}", er.FormatMessage());

                return;
            }


            // Get the current job information and update it with the specified machine and user names
            JOB_INFO_1 di2 = GetJob<JOB_INFO_1>(hPrinter, jobId);
            // Only the machine and user name fields change; the rest of the JOB_INFO_1 record is
            // written back as it was read.
            di2.pMachineName = job.OriginatingHost;
            di2.pUserName = job.UserName;

            if (!SetJob(hPrinter, jobId, ref di2))
            {
                Win32Error er = Kernel32.GetLastError();
                JobContext.Logger.Error("Error on SetJob: {0}", er.FormatMessage());
                AbortPrinter(hPrinter);
                return;
            }

            #region StartPagePrint

            byte[] fileBytes;
            try
            {
                // The file is read fully into memory before the page starts. A read failure aborts
                // the started document and rethrows to the caller, unlike the other failures,
                // which are logged and return.
                fileBytes = File.ReadAllBytes(job.GetSPLFileName());
            }
            catch
            {
                AbortPrinter(hPrinter);
                throw;
            }

            if (!StartPagePrinter(hPrinter))
            {
                Win32Error er = Kernel32.GetLastError();
                JobContext.Logger.Error("Error on StartPagePrinter: {0}", er.FormatMessage());
                AbortPrinter(hPrinter);
                return;

            }
            // The whole file goes out in one call inside one page, and the count of bytes written
            // is discarded.
            if (!WritePrinter(hPrinter, fileBytes, fileBytes.Length, out _))
            {
                Win32Error er = Kernel32.GetLastError();
                JobContext.Logger.Error("Error on WritePrinter: {0}", er.FormatMessage());
                AbortPrinter(hPrinter);
                return;

            }
            if (!EndPagePrinter(hPrinter))
            {
                Win32Error er = Kernel32.GetLastError();
                JobContext.Logger.Error("Error on EndPagePrinter: {0}", er.FormatMessage());
                AbortPrinter(hPrinter);
                return;

            }

            if (!EndDocPrinter(hPrinter))
            {
                Win32Error er = Kernel32.GetLastError();
                JobContext.Logger.Error("Error on EndDocPrinter: {0}", er.FormatMessage());
                AbortPrinter(hPrinter);
                return;

            }
            // Recording happens only after EndDocPrinter succeeds, keyed by the new spooler job id
            // as a string, with the original PrintJob as the value.
            contingencyJobsManager.AddRedirectJob(jobId.ToString(), job);
            #endregion
        }


    }

}
