/*
 * Records when each spooler job ID was registered and treats a repeat within 60 seconds as a
 * duplicate, under one lock.
 */
using System;
using System.Collections.Generic;
namespace CalleNix.Domain.Features.PrinterMonitoring.WinSpool;

public class WinJobsDuplicates : IWinJobsDuplicates
{

    private readonly Dictionary<uint, DateTime> jobs = [];
    private readonly object mutex = new();

    public bool IsDuplicated(uint jobId)
    {
        lock (mutex)
        {
            if (!(jobs.TryGetValue(jobId, out DateTime value))) return false;

            TimeSpan timeSpan = (DateTime.Now).Subtract(value);

            // The cut-off is inclusive: a job registered 60 s ago counts as a duplicate, and one
            // registered 61 s ago does not.
            return (timeSpan.TotalSeconds <= 60);
        }
    }

    public void RegisterJob(uint jobId)
    {
        lock (mutex)
        {
            jobs[jobId] = DateTime.Now;
        }
    }
}
