/*
 * Declares Windows spool job handling: pausing and resuming a job by its numeric id, and
 * asynchronously processing a new job with the WinPrintBackendType given alongside its id.
 */
using CalleNix.Domain.Models;
using System.Threading;
using System.Threading.Tasks;

namespace CalleNix.Domain.Features.PrinterMonitoring.WinSpool;

public interface IWinJobNotificationProcessor
{
    void PauseJob(uint jobId);
    void ResumeJob(uint jobId);
    Task ProcessNewJob(WinPrintBackendType backend, uint jobId, CancellationToken cToken);
}
