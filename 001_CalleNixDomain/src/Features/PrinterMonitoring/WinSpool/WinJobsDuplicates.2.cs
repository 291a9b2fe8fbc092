/*
 * Flags a print job id as a duplicate when it was first seen no more than 60 seconds ago. The
 * first call for an id records the time and returns false. The stored time is never refreshed, so
 * later calls return true within that minute and false after it.
 */
using System;
using System.Collections.Generic;

namespace CalleNix.Domain.Features.PrinterMonitoring.WinSpool;

public class WinJobsDuplicates : IWinJobsDuplicates
{
    private readonly Dictionary<uint, DateTime> jobs  = new();
    private readonly object mutex = new();

    public bool IsDuplicated(uint jobId)
    {
        lock (mutex)
        {
            if (!jobs.TryGetValue(jobId, out var val))
            {
                jobs[jobId] = DateTime.UtcNow;
                return false;
            }

            var age = DateTime.UtcNow.Subtract(val);
            return age.TotalSeconds <= 60;
        }
    }
}
