/*
 * Reads a spooler job by id, along with its nullable status and its printed page count.
 */
using CalleNix.Domain.Models;

namespace CalleNix.Infra.ExternalServices.WinSpool;

public interface IWinJobGetter
{
    bool GetJob(uint jobId, out PrintJob printJob);
    Vanara.PInvoke.WinSpool.JOB_STATUS? GetJobStatus(uint jobId);
    uint GetPrintedPages(uint jobId);
}
