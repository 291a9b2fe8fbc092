/*
 * Changes Windows spooler jobs. SetStatus sends a job control command such as pause or resume,
 * either through a print server handle it opens and closes itself or through a handle the caller
 * owns. SetJobTitle rewrites a job's document name. Both SetStatus forms log failures instead of
 * throwing.
 */
using CalleNix.Domain.ExternalServices.WinSpool;
using CalleNix.Domain.Models;
using Serilog;
using System;
using Vanara.PInvoke;
using static Vanara.PInvoke.WinSpool;

namespace CalleNix.Infra.ExternalServices.WinSpool
{
    public class WinJobSetter : IWinJobSetter
    {
        public void SetStatus(uint jobId, JOB_CONTROL status)
        {
            SafeHPRINTER hPrinter = null;
            try
            {
                var printerDefaults = new PRINTER_DEFAULTS
                {
                    DesiredAccess = ACCESS_MASK.SERVER_ACCESS_ADMINISTER | ACCESS_MASK.SERVER_ACCESS_ENUMERATE,
                    pDatatype = null,
                    pDevMode = null,
                };

                // A null name opens the local print server rather than a named printer, so server
                // access rights are requested; a false return, null or invalid handle each log and
                // return.
                if (!OpenPrinter(null, out hPrinter, printerDefaults) || hPrinter == null || hPrinter.IsInvalid)
                {
                    Log.Error("Failed to open printer for job id: {0}. Error: {1}", jobId, Kernel32.GetLastError());
                    return;
                };

                SetStatus(hPrinter, jobId, status);
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Failed to set status {0} for job: {1}", status, jobId);

            }
            finally
            {
                // The finally block closes the handle on every path, including the failed-open
                // return; the null check covers an exception thrown before OpenPrinter assigned
                // it.
                hPrinter?.Close();
            }
        }

        /// <summary>
        /// The caller keeps ownership of hPrinter; it is not closed here.
        /// </summary>
        public void SetStatus(SafeHPRINTER hPrinter, uint jobId, JOB_CONTROL status)
        {
            try
            {
                if (!SetJob(hPrinter, jobId, status))
                {
                    Log.Error("Failed to set status {0} for job id: {1}. Error: {2}", status, jobId, Kernel32.GetLastError());
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Failed to set status {0} for job: {1}", status, jobId);
            }
        }

        public void SetJobTitle(PrintJob job, string newTitle)
        {
            PRINTER_DEFAULTS printerDefaults = new PRINTER_DEFAULTS
            {
                DesiredAccess = ACCESS_MASK.PRINTER_ACCESS_ADMINISTER,
                pDatatype = null,
                pDevMode = null,
            };
            OpenPrinter(job.PrinterInfo.PrinterName, out SafeHPRINTER hPrinter, printerDefaults);
            // The full JOB_INFO_2 record is read so that writing it back changes only the document
            // name; JobId must parse as an unsigned integer, or uint.Parse throws.
            var jInfo = GetJob<JOB_INFO_2>(hPrinter, uint.Parse(job.JobId));
            jInfo.pDocument = newTitle;
            SetJob(hPrinter, uint.Parse(job.JobId), ref jInfo);
        }
    }
}
