/*
 * Fills a PrintJob in place with what its processing needs, one step per method. The steps cover
 * the registered printer, a remote server connection, redirected contingency data, the pop-up user
 * and advanced settings. Order matters: the remote server step reads the PrinterInfo that
 * WithPrinterInfo sets, and JobContextManager calls the steps in that order.
 */
using CalleNix.Domain.Features.Contingency;
using CalleNix.Domain.Features.PopUps;
using CalleNix.Domain.Features.PrinterMonitoring;
using CalleNix.Domain.Features.Settings;
using CalleNix.Domain.Commons.Exceptions;
using CalleNix.Domain.Models;

namespace CalleNix.Domain.Commons.Contexts
{
    public class JobContextBuilder : IJobContextBuilder
    {
        private readonly IPrintersCache printersCache;
        private readonly IRemoteServerManager remoteServerManager;
        private readonly IPopUpClients popUpClients;
        private readonly IContingencyJobsManager contingencyJobsManager;
        private readonly ISettingsLoader settingsLoader;

        public JobContextBuilder(IPrintersCache printersCache,
                                IRemoteServerManager remoteServerManager,
                                IPopUpClients popUpClients,
                                IContingencyJobsManager contingencyJobsManager,
                                ISettingsLoader settingsLoader)
        {
            this.printersCache = printersCache;
            this.remoteServerManager = remoteServerManager;
            this.popUpClients = popUpClients;
            this.contingencyJobsManager = contingencyJobsManager;
            this.settingsLoader = settingsLoader;
        }

        /// <summary>
        /// Throws JobProcessException when the cache lookup fails or yields null; this aborts the
        /// remaining setup steps.
        /// </summary>
        public void WithPrinterInfo(PrintJob printJob)
        {
            if (!printersCache.GetCacheByName(printJob.PrinterName, out var printer) || printer == null)
                throw new JobProcessException("Printer is not registered. Please restart the service");

            printJob.PrinterInfo = printer;
        }

        /// <summary>
        /// Does nothing when no remote server is found for the printer. Otherwise it connects the
        /// local pop-up to that server's address.
        /// </summary>
        public void WithRemoteServerSupport(PrintJob printJob, CancellationToken cToken)
        {
            if(remoteServerManager.TryGetRemoteServer(printJob.PrinterInfo, out var remoteServer, cToken))
                remoteServerManager.ConnectLocalPopUpToRemoteServer(remoteServer.Address.ToString(), cToken);
        }

        /// <summary>
        /// Copies the redirected job's data onto printJob only when an entry exists for this job
        /// id.
        /// </summary>
        public void WithContingencyRedirection(PrintJob printJob)
        {
            if(contingencyJobsManager.PopRedirectedJob(printJob.JobId, out var redirectedJob))
                contingencyJobsManager.LoadRedirectedJobInfo(printJob, redirectedJob);
        }

        /// <summary>
        /// Keeps an existing PopupUser; only a null one is looked up by user name and originating
        /// host.
        /// </summary>
        public void WithPopUps(PrintJob printJob)
        {
            printJob.PopupUser ??= popUpClients.GetUser(printJob.UserName, printJob.OriginatingHost);
        }

        /// <summary>
        /// Blocks the calling thread until the settings load finishes. If cToken is cancelled, Wait
        /// throws OperationCanceledException.
        /// </summary>
        public void WithAdvancedSettings(PrintJob printJob, CancellationToken cToken)
        {
            settingsLoader.LoadAdvancedSettings(printJob, cToken).Wait(cToken);
        }
    }
}
