/*
 * Checks before printing whether a job's network printer answers, and if it doesn't, lets the user
 * redirect the job to a cached printer. ExecuteStep runs a chain of guards, then the connection
 * test, which shows a progress popup when the test isn't done within two seconds, then the
 * contingency popup. A redirect cancels the current job by throwing UserCanceledException, which
 * propagates. Other failures inside the try are logged and the step returns.
 * OfflinePrinterException is raised when the printer is offline and no cached printer is
 * available.
 */
using CalleNix.Domain.Commons;
using CalleNix.Domain.Commons.Contexts;
using CalleNix.Domain.Commons.Exceptions;
using CalleNix.Domain.Commons.Sockets;
using CalleNix.Domain.Defaults;
using CalleNix.Domain.Features.PopUps;
using CalleNix.Domain.Features.PrinterMonitoring;
using CalleNix.Domain.Models;
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace CalleNix.Domain.Features.JobProcessing.Steps
{
    public class ConnectionTestStep : IConnectionTestStep
    {
        private readonly IConnectionTest connectionTest;
        private readonly IContingencyPopUp contingencyPopUp;
        private readonly IPrintersCache printersCache;
        private readonly IJobRedirector jobRedirector;
        private readonly IConnectionTestPopUp connectionTestPopUp;
        private readonly IErrorPopUp errorPopUp;
        private readonly IRemoteServerManager remoteServerManager;

        public ConnectionTestStep(
            IConnectionTest connectionTest,
            IContingencyPopUp contingencyPopUp,
            IPrintersCache printersCache,
            IJobRedirector jobRedirector,
            IConnectionTestPopUp connectionTestPopUp,
            IErrorPopUp errorPopUp,
            IRemoteServerManager remoteServerManager)
        {
            this.connectionTest = connectionTest;
            this.contingencyPopUp = contingencyPopUp;
            this.printersCache = printersCache;
            this.jobRedirector = jobRedirector;
            this.connectionTestPopUp = connectionTestPopUp;
            this.errorPopUp = errorPopUp;
            this.remoteServerManager = remoteServerManager;
        }

        public async Task ExecuteStep(PrintJob job, CancellationToken cToken)
        {
            try
            {
                if(!this.Validate(job, cToken))
                {
                    return;
                }

                if (await ConnectionTest(job, cToken))
                {
                    JobContext.Logger.Debug("Network printer is online");
                    return;
                }

                await RedirectJob(job, cToken);
            }
            catch (UserCanceledException)
            {
                throw;
            }
            catch (AggregateException ae) when (ae.InnerException is UserCanceledException)
            {
                throw ae.InnerException;
            }
            catch (Exception e)
            {
                JobContext.Logger.Error(e, "Printer Connection Test failed to execute");
                return;
            }

            // Reached only when the test reports offline and RedirectJob returns without throwing,
            // which happens when the printer cache is empty. It sits outside the try, so the
            // general catch can't swallow it.
            throw new OfflinePrinterException("Printer " + job.PrinterInfo.PrinterName + " is offline");
        }

        private async Task<bool> ConnectionTest(PrintJob job, CancellationToken cToken)
        {
            // Runs on the thread pool, so the two-second wait below can end while the test is
            // still running.
            var testTask = Task.Run(() => this.connectionTest.TestPrinterConnection(job.PrinterInfo, job.Settings.ContingencyTimeout, cToken), cToken);
            Task? popupTask = null;

            var waitTestResult = TimeSpan.FromSeconds(2);

            // WaitAsync throws on timeout, fault or cancellation, and ContinueWith turns each of
            // these into false. So a slow test and a failed test both show the popup. For example,
            // a test that finishes in 1 s shows nothing; one that takes 8 s shows the popup after
            // 2 s.
            if (!await testTask.WaitAsync(waitTestResult, cToken).ContinueWith((tsk) => tsk.IsCompletedSuccessfully))
            {
                popupTask = this.connectionTestPopUp.Show(job, cToken);
                // Blocks the calling thread until the test or the popup finishes. Index 1 is the
                // popup.
                var completedTaskIdx = Task.WaitAny([testTask, popupTask], cToken);

                // A faulted popup counts as the user stopping the test. An error popup is shown,
                // and the popup's AggregateException is thrown for ExecuteStep to unwrap.
                if (completedTaskIdx == 1 && popupTask != null && popupTask.IsCompleted && popupTask.IsFaulted)
                {
                    this.errorPopUp.Show(job, new ConnectionTestCanceledException(), cToken);
                    throw popupTask.Exception!;
                }
            }

            if (popupTask != null)
            {
                // Closes the progress popup once the test has finished or the popup has ended
                // without a fault.
                job.PopupUser.KillPopUps();
            }

            // If the popup closed normally first, this still waits for the test result.
            return await testTask;
        }

        private async Task RedirectJob(PrintJob job, CancellationToken cToken)
        {
            // Every cached printer becomes a candidate, and LastUse is MinValue for each of them.
            var contingencyList = this.printersCache.GetAllCacheById().Values.Select(p => new PrinterContingencyInfo { Address = p.NetworkAddress, Name = p?.PrinterName ?? string.Empty, LastUse = DateTime.MinValue }).ToList();

            if (contingencyList.Count > 0)
            {
                var selectedOnCache = await this.contingencyPopUp.Show(job, GlobalizationConstants.ContingencyTitlePrinterError, contingencyList, cToken);

                this.jobRedirector.RedirectJob(job, selectedOnCache.Name);

                // After the redirect, the current job is cancelled by throwing, so it doesn't
                // continue to the offline printer.
                throw new UserCanceledException("Job canceled and redirect to another printer");
            }
        }

        /// <summary>
        /// Returns false to skip the test. The order matters: PopupUser is checked for null before
        /// it is dereferenced further down.
        /// </summary>
        private bool Validate(PrintJob job, CancellationToken cToken)
        {
            if (job.IsVirtualQueueJob)
            {
                JobContext.Logger.Debug("Connection test step will be skipped because this is a public server");
                return false;
            }

            if (job.PopupUser == null)
            {
                JobContext.Logger.Debug("Connection test step will be skipped because the client is running on interfaceless mode");
                return false;
            }

            if (!job.Settings.EnablePrinterOfflineFallback)
            {
                JobContext.Logger.Debug("Connection test is disabled by settings.");
                return false;
            }

            // Printers reached through a known remote print server are not tested directly.
            if (this.remoteServerManager.TryGetRemoteServer(job.PrinterInfo.NetworkAddress, job.PrinterInfo.SerialNumber, out RemoteServer? remoteServer, cToken))
            {
                JobContext.Logger.Debug("Connection test is disabled. This is printer is hosted on a remote {0} printer server: {1}", remoteServer!.PlatformName, remoteServer.Address);
                return false;
            }

            if (!job.PrinterInfo.HasNetworkPort)
            {
                JobContext.Logger.Debug("Connection test is disabled. This is not a network printer");
                return false;
            }

            // A popup user on another machine means the job came through a shared printer.
            if(job.PopupUser.MachineName != Environment.MachineName && !job.Settings.EnableContingencyForSharedPrinters)
            {
                JobContext.Logger.Debug("Connection test is disabled for shared printers");
                return false;
            }

            if (job.SecurePrint.LocalSecurePrintEnabled || job.SecurePrint.IsReleasedByReleaser)
            {
                JobContext.Logger.Debug("Connection test is disabled when the Local Secure Print is enabled");
                return false;
            }
            return true;
        }
    }
}
