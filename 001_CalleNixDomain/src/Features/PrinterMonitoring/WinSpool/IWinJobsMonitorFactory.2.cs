/*
 * Declares a factory that returns an IWinJobsMonitor for the printer name passed in.
 */
using System.Collections.Concurrent;
using System.ComponentModel.Design;


namespace CalleNix.Domain.Features.PrinterMonitoring.WinSpool;

public interface IWinJobsMonitorFactory
{
    IWinJobsMonitor Create(string printerName);
}
