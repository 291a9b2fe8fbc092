/*
 * Subscribes to printer cache changes and, on each change, starts job monitoring on a new thread;
 * cancelling the token stops the jobs monitor. ExecuteInternalAsync only registers these hooks and
 * returns a completed task.
 */
using CalleNix.Domain.Commons;
using CalleNix.Domain.Features.PrinterMonitoring;
using CalleNix.Domain.Features.PrinterMonitoring.WinSpool;

namespace CalleNix.Application.Features.WindowsOnly
{
    public class WinJobsMonitorFeature : TorrelioBackgroundService
    {
        private readonly IPrintersCache printersCache;
        private readonly IWinJobsMonitorManager jobsMonitorManager;

        public WinJobsMonitorFeature(IPrintersCache printersCache,
            IWinJobsMonitorManager jobsMonitorManager)
        {
            this.printersCache = printersCache;
            this.jobsMonitorManager = jobsMonitorManager;
        }

        protected override Task ExecuteInternalAsync(CancellationToken cToken)
        {
            printersCache.OnChanged += OnPrinterListChange;

            cToken.Register(() =>
            {
                jobsMonitorManager.StopMonitoringJobs();
            });

            return Task.CompletedTask;
        }

        public void OnPrinterListChange()
        {
            // Each change starts its own thread and the event handler returns without waiting for
            // monitoring to finish.
            new Thread(() =>
            {
                jobsMonitorManager.MonitorPrintJobs();
            }).Start();
        }
    }
}
