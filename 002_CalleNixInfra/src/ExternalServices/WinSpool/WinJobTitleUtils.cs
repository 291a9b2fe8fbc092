/*
 * Renames a spooled job. It opens the job's printer with administer rights, reads the job's
 * JOB_INFO_2 record, replaces the document name and writes the record back with no control
 * command.
 */
using CalleNix.Domain.Commons;
using CalleNix.Domain.Models;
using Vanara.PInvoke;
using static Vanara.PInvoke.WinSpool;

namespace CalleNix.Infra.ExternalServices.WinSpool;
public class WinJobTitleUtils : IJobTitleUtils
{
    public void SetJobTitle(PrintJob job, string newTitle)
    {
        PRINTER_DEFAULTS pd = new()
        {
            DesiredAccess = ACCESS_MASK.PRINTER_ACCESS_ADMINISTER,
            pDatatype = null,
            pDevMode = null
        };

        SafeHPRINTER? hPrinter = null;
        try
        {
            OpenPrinter(job.PrinterInfo.PrinterName, out hPrinter, pd);
            // JobId is a string and is parsed to uint twice. A non-numeric id throws a
            // FormatException to the caller, while finally still releases the handle.
            JOB_INFO_2 jobInfo = GetJob<JOB_INFO_2>(hPrinter, uint.Parse(job.JobId));

            jobInfo.pDocument = newTitle;
            SetJob(hPrinter, uint.Parse(job.JobId), ref jobInfo, JOB_CONTROL.JOB_CONTROL_NONE);
        }
        finally
        {
            hPrinter?.Dispose();
        }
    }
}
