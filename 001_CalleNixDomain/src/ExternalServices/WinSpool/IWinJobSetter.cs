/*
 * Sets a spooler job's control status, either by job id alone or with a given printer handle, and
 * changes a job's title.
 */
using CalleNix.Domain.Models;

namespace CalleNix.Domain.ExternalServices.WinSpool
{
    public interface IWinJobSetter
    {
        void SetStatus(uint jobId, Vanara.PInvoke.WinSpool.JOB_CONTROL status);
        void SetStatus(Vanara.PInvoke.WinSpool.SafeHPRINTER hPrinter, uint jobId, Vanara.PInvoke.WinSpool.JOB_CONTROL status);
        void SetJobTitle(PrintJob job, string newTitle);
    }
}
