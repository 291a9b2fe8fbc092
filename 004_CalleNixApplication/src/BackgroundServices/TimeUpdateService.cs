/*
 * Runs a periodic time update: each loop pass fetches the control settings, starts an update pass
 * on the thread pool without awaiting it, and waits the JobAccounting.TimeUpdate minutes from
 * those settings. The first pass of an instance performs a full printer sync. Every pass then
 * syncs printers, runs the print log feature, and cleans up the session, duplicate, recently
 * processed, billing, virtual queue, contingency and legacy caches in that order. A static
 * semaphore lets at most one pass run at a time, and a pass that finds it held is dropped rather
 * than queued.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using CalleNix.Domain.Commons;
using CalleNix.Domain.Defaults;
using CalleNix.Domain.Features.Contingency;
using CalleNix.Domain.Features.JobProcessing;
using CalleNix.Domain.Features.NPL;
using CalleNix.Domain.Features.PrintJobBilling;
using CalleNix.Domain.Features.PrinterMonitoring.Sync;
using CalleNix.Domain.Features.SessionMemory;
using CalleNix.Domain.Features.Settings;
using CalleNix.Domain.Features.VirtualQueues;
using CalleNix.Domain.Legacy.Cache;
using Serilog;

namespace CalleNix.Application.BackgroundServices
{
    public class TimeUpdateService : TorrelioBackgroundService
    {
        private readonly IControlSettingsManager controlSettingsManager;
        private readonly ITimeUpdatePrintersSync printersSync;
        private readonly IPrintLogFeature printLogFeature;
        private readonly ISessionMemoryCache sessionMemoryCache;
        private readonly IDuplicateJobsManager duplicatedJobsManager;
        private readonly IRecentlyProcessedJobs recentlyProcessedJobs;
        private readonly IBillingCache billingCache;
        private readonly IVirtualQueuesJobManager virtualQueuesJobManager;
        private readonly IContingencyJobsManager contingencyJobsManager;
        private readonly IFullPrintersSync fullPrintersSync;
        private readonly IJobLegacyCache legacyCache;
        /// <summary>
        /// Static, so it is shared by every instance of this class and by anything that calls the
        /// public RunTimeUpdate.
        /// </summary>
        private static readonly SemaphoreSlim semaphore = new(1, 1);

        /// <summary>
        /// Cleared before FullSync runs, so a full sync that fails is not retried; later passes
        /// only do the regular sync.
        /// </summary>
        private bool firstRun = true;

        public TimeUpdateService(IControlSettingsManager controlSettingsManager, ITimeUpdatePrintersSync printersSync, IPrintLogFeature printLogFeature, ISessionMemoryCache sessionMemoryCache,
            IDuplicateJobsManager duplicatedJobsManager, IRecentlyProcessedJobs recentlyProcessedJobs, IBillingCache billingCache, IVirtualQueuesJobManager virtualQueuesJobManager, 
            IContingencyJobsManager contingencyJobsManager, IFullPrintersSync fullPrintersSync, IJobLegacyCache legacyCache)
        {
            this.controlSettingsManager = controlSettingsManager;
            this.printersSync = printersSync;
            this.printLogFeature = printLogFeature;
            this.sessionMemoryCache = sessionMemoryCache;
            this.duplicatedJobsManager = duplicatedJobsManager;
            this.recentlyProcessedJobs = recentlyProcessedJobs;
            this.billingCache = billingCache;
            this.virtualQueuesJobManager = virtualQueuesJobManager;
            this.contingencyJobsManager = contingencyJobsManager;
            this.fullPrintersSync = fullPrintersSync;
            this.legacyCache = legacyCache;
        }

        protected override async Task ExecuteInternalAsync(CancellationToken cToken)
        {
            Domain.Models.Settings.Host.ControlSettings lastSettings = null;
            while (!cToken.IsCancellationRequested)
            {
                Domain.Models.Settings.Host.ControlSettings cSettings;
                try
                {
                    cSettings = await controlSettingsManager.GetControlSettings(cToken, true);
                    lastSettings = cSettings;
                }
                catch (Exception e) when (lastSettings != null && !cToken.IsCancellationRequested)
                {
                    Log.Error(e, "Error getting control settings, using the last known settings");
                    cSettings = lastSettings;
                }
                // Not awaited, so the wait below starts at once and the interval runs from start
                // to start; a pass still running when the next one starts makes the new one return
                // at the semaphore.
                Task.Run(() => RunTimeUpdate(cToken, cSettings));
                Log.Debug("The next TimeUpdate will run within {0} minutes", cSettings.JobAccounting.TimeUpdate);
                await Task.Delay(TimeSpan.FromMinutes(cSettings.JobAccounting.TimeUpdate), cToken);
            }
            Log.Debug("TimeUpdateService stopped");
        }

        public async Task RunTimeUpdate(CancellationToken cToken, Domain.Models.Settings.Host.ControlSettings cSettings)
        {
            // A zero timeout returns false at once when another pass holds the semaphore.
            if (!await semaphore.WaitAsync(0, cToken))
            {
                return;
            }
            try
            {
                if (firstRun)
                {
                    firstRun=false;
                    await fullPrintersSync.FullSync(cToken);
                }
                Log.Debug("Performing the TimeUpdate");
                // An exception in any step skips the steps after it for this pass; it is logged
                // below, and the semaphore is still released.
                await printersSync.Sync(cToken);
                printLogFeature.ExecuteFeature(cToken);
                sessionMemoryCache.DoCleanup();
                duplicatedJobsManager.DoCleanup();
                recentlyProcessedJobs.DoCleanup();
                billingCache.DoCleanup();
                virtualQueuesJobManager.DoCleanup();
                contingencyJobsManager.DoCleanup();
                legacyCache.DoCleanup();
            }
            catch (Exception e)
            {
                Log.Error(e, "Error on time update");
            }
            finally
            {
                semaphore.Release();
            }
        }
    }
}
