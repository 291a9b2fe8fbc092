using System;

namespace CalleNix.Domain.Features.PrinterMonitoring.WinSpool;

/// <summary>
/// Responsible for monitoring new and removed jobs on a printer     
/// </summary>
public interface IWinJobsMonitor : IDisposable
{
    /// <summary>
    /// Starting and stopping are separate from Dispose, which releases the monitor.
    /// </summary>
    void StartMonitor();
    void StopMonitor();
}
