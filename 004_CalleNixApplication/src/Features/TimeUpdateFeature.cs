/*
 * Runs a periodic TimeUpdate pass: it reads control settings, then refreshes printer monitoring,
 * runs the print log, adds printers to the host database and cleans the session memory, duplicate
 * job, recently processed and billing caches, in that order. The wait in minutes comes from
 * JobAccounting.TimeUpdate in the settings read on each loop. A static semaphore lets only one
 * pass run at a time across all instances, and because RunTimeUpdate is public, calls made while a
 * pass is running are skipped rather than queued.
 */
using CalleNix.Domain.Commons;
using CalleNix.Domain.ExternalServices.Host;
using CalleNix.Domain.Features.JobProcessing;
using CalleNix.Domain.Features.NPL;
using CalleNix.Domain.Features.PrintJobBilling;
using CalleNix.Domain.Features.PrinterMonitoring;
using CalleNix.Domain.Features.Settings;
using CalleNix.Domain.Features.SessionMemory;
using CalleNix.Domain.Models.Settings.Host;
using Serilog;

namespace CalleNix.Application.Features
{
    public class TimeUpdateFeature : TorrelioBackgroundService
    {
        private readonly IControlSettingsManager controlSettingsManager;
        private readonly IPrinterMonitoringFeature printerMonitoringFeature;
        private readonly IPrintLogFeature printLogFeature;
        private readonly ISessionMemoryCache sessionMemoryCache;
        private readonly IHostPrinterDatabase hostPrinterDatabase;
        private readonly IDuplicateJobsManager duplicatedJobsManager;
        private readonly IRecentlyProcessedJobs recentlyProcessedJobs;
        private readonly IBillingCache billingCache;

        /// <summary>
        /// Static with a count of one, so it is shared by every TimeUpdateFeature instance and at
        /// most one RunTimeUpdate body runs at a time.
        /// </summary>
        private static readonly SemaphoreSlim semaphore = new(1, 1);

        public TimeUpdateFeature(
            IControlSettingsManager controlSettingsManager,
            IPrinterMonitoringFeature printerMonitoringFeature,
            IPrintLogFeature printLogFeature,
            ISessionMemoryCache sessionMemoryCache,
            IHostPrinterDatabase hostPrinterDatabase,
            IDuplicateJobsManager duplicatedJobsManager,
            IRecentlyProcessedJobs recentlyProcessedJobs,
            IBillingCache billingCache
        )
        {
            this.controlSettingsManager = controlSettingsManager;

            this.printerMonitoringFeature = printerMonitoringFeature;

            this.printLogFeature = printLogFeature;

            this.sessionMemoryCache = sessionMemoryCache;

            this.hostPrinterDatabase = hostPrinterDatabase;

            this.duplicatedJobsManager = duplicatedJobsManager;

            this.recentlyProcessedJobs = recentlyProcessedJobs;

            this.billingCache = billingCache;
        }

        protected override async Task ExecuteInternalAsync(CancellationToken cToken)
        {
            while (!cToken.IsCancellationRequested)
            {
                // .Result blocks the loop until settings arrive; an exception here is outside
                // RunTimeUpdate's handler and propagates out of ExecuteInternalAsync.
                var cSettings = controlSettingsManager.GetControlSettings(cToken).Result;

                await RunTimeUpdate(cToken, cSettings);

                Log.Debug("The next TimeUpdate will run within {0} minutes", cSettings.JobAccounting.TimeUpdate);

                // The same settings object sets both the logged value and the wait, e.g. a
                // TimeUpdate of 10 waits ten minutes before the next read.
                await Task.Delay(TimeSpan.FromMinutes(cSettings.JobAccounting.TimeUpdate), cToken);
            }
        }

        public async Task RunTimeUpdate(CancellationToken cToken, ControlSettings cSettings)
        {
            // A zero timeout makes this a try-acquire: if another pass holds the semaphore it
            // returns false at once and this call does nothing.
            if (!await semaphore.WaitAsync(0, cToken))
            {
                Log.Debug("A TimeUpdate is already running; this run is skipped");
                return;
            }

            try
            {
                Log.Debug("Performing the TimeUpdate");
                // Printer monitoring is awaited first with true, so the later steps run after it
                // completes; a throw in any step skips all remaining steps of this pass.
                await printerMonitoringFeature.ExecuteFeature(true, cToken);

                printLogFeature.ExecuteFeature(cToken);

                await hostPrinterDatabase.AddPrintersToHostDatabase(cToken);

                sessionMemoryCache.DoCleanup();

                duplicatedJobsManager.DoCleanup();

                recentlyProcessedJobs.DoCleanup();

                billingCache.DoCleanup();
            }
            catch (Exception e)
            {
                // Errors are logged and swallowed, so the loop in ExecuteInternalAsync keeps
                // running.
                Log.Error(e, "Error on time update");
            }
            finally
            {
                // Release is reached only after a successful acquire, because the early return
                // above comes before this try.
                semaphore.Release();
            }
        }
    }
}
