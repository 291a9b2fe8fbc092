/*
 * Declares a try-pattern fetch of a PrintJob by id, plus its printed pages.
 */
using CalleNix.Domain.Models;

namespace CalleNix.Infra.ExternalServices.WinSpool;

public interface IWinJobGetter
{
    bool GetJob(uint jobId, out PrintJob printJob);
    uint GetPrintedPages(uint jobId);
}
