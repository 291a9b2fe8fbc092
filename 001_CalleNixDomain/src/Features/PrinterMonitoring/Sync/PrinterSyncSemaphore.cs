/*
 * Provides one process-wide single-slot lock that the removal sync and the timed printer sync both
 * take, so their runs don't overlap.
 */
namespace CalleNix.Domain.Features.PrinterMonitoring.Sync;

public static class PrinterSyncSemaphore
{
    public static readonly SemaphoreSlim Semaphore = new(1, 1);
}
