/*
 * Checks whether a job's network printer can be reached and, when it cannot, lets the user pick a
 * contingency printer. ExecuteStep first runs Validate, which skips the check for jobs with no
 * popup user, with contingency disabled, on a remote print server, with no TCP/IP port, or on a
 * shared printer when contingency for shared printers is off. ConnectionTest runs the probe in the
 * background and shows a waiting popup if it takes longer than two seconds. When the probe fails,
 * RedirectJob offers the cached printers, and the step then throws whether or not a printer was
 * offered.
 */
using CalleNix.Domain.Commons;
using CalleNix.Domain.Commons.Contexts;
using CalleNix.Domain.Commons.Exceptions;
using CalleNix.Domain.Commons.Sockets;
using CalleNix.Domain.Features.PopUps;
using CalleNix.Domain.Features.PrinterMonitoring;
using CalleNix.Domain.Models;

namespace CalleNix.Domain.Features.JobProcessing.Steps;

public class ConnectionTestStep(IConnectionTest connectionTest, IContingencyPopUp contingencyPopUp, IPrintersCache printersCache,
                                IJobRedirector jobRedirector, IConnectionTestPopUp connectionTestPopUp, IErrorPopUp errorPopUp,
                                IRemoteServerManager remoteServerManager) : IConnectionTestStep
{
    /// <summary>
    /// Returns normally only when validation skips the test or the printer answers. An offline
    /// printer always ends in an exception: UserCanceledException from RedirectJob, or
    /// OfflinePrinterException when the printer cache is empty.
    /// </summary>
    public async Task ExecuteStep(PrintJob job, CancellationToken cToken)
    {
        if (!Validate(job, cToken))
        {
            return;
        }
        if (await ConnectionTest(job, cToken))
        {
            JobContext.Logger.Debug("Network printer is online");
            return;
        }
        await RedirectJob(job, cToken);
        // Reached only when RedirectJob returned without throwing, which happens when the cache
        // held no printers.
        throw new OfflinePrinterException($"Printer {job.PrinterInfo.PrinterName} is offline");
    }
    private async Task<bool> ConnectionTest(PrintJob job, CancellationToken cToken)
    {
        TimeSpan waitDelay = TimeSpan.FromSeconds(2);
        Task<bool> connectionTestTask = Task.Run(() => connectionTest.TestPrinterConnection(job.PrinterInfo, job.Settings.ContingencyTimeout, cToken), cToken);
        Task? popupTask = null;
        // The popup appears only if the probe has not finished within the two-second delay, so a
        // quick answer never shows a dialog.
        if (!connectionTestTask.Wait(waitDelay, cToken))
        {
            popupTask = connectionTestPopUp.Show(job, cToken);
            // Index 1 is the popup task. If the popup finishes first and has faulted, the user
            // sees an error and the popup's AggregateException is rethrown, leaving the probe's
            // result unused.
            if (Task.WaitAny([connectionTestTask, popupTask], cToken) == 1 && popupTask is { IsCompleted: true, IsFaulted: true } )
            {
                errorPopUp.Show(job, new ConnectionTestCanceledException(), cToken);
                throw popupTask.Exception;
            }
        }
        if (popupTask is not null)
        {
            // Closes the waiting popup once the probe has finished.
            job.PopupUser.KillPopUps();
        }
        return await connectionTestTask;
    }
    private async Task RedirectJob(PrintJob job, CancellationToken cToken)
    {
        // Every cached printer becomes a candidate. Null entries, a missing IP or a missing name
        // become empty strings, and LastUse is set to DateTime.MinValue.
        List<PrinterContingencyInfo> printerInfos = printersCache
            .GetCacheCopy()
            .Values.Select(p => new PrinterContingencyInfo
            {
                Address = p?.TcpIpPort?.Ip ?? string.Empty,
                Name = p?.PrinterName ?? string.Empty,
                LastUse = DateTime.MinValue
            })
            .ToList();
        if (printerInfos.Count > 0)
        {
            PrinterContingencyInfo redirectPrinterInfo = await contingencyPopUp.Show(job, "@@ContingencyTitlePrinterError", printerInfos, cToken);
            // Redirects the job by the name of the printer the user picked, then throws so that
            // processing of the current job stops.
            jobRedirector.RedirectJob(job, redirectPrinterInfo.Name);
            throw new UserCanceledException("Job canceled and redirect to another printer");
        }
    }
    private bool Validate(PrintJob job, CancellationToken cToken)
    {
        if (job.PopupUser == null)
        {
            JobContext.Logger.Debug("Connection test step will be skipped because the client is running on interfaceless mode");
            return false;
        }
        if (!job.Settings.EnableContingency)
        {
            return false;
        }
        if (remoteServerManager.TryGetRemoteServer(job.PrinterInfo, out RemoteServer remoteServer, cToken))
        {
            JobContext.Logger.Debug("This is printer is hosted on a remote {0} printer server: {1}", remoteServer.PlatformName, remoteServer.Address);
            return false;
        }
        if(job.PrinterInfo.TcpIpPort == null)
        {
            JobContext.Logger.Debug("This is not a network printer");
            return false;
        }
        if (job.PopupUser.MachineName != Environment.MachineName && !job.Settings.EnableContingencyForSharedPrinters)
        {
            JobContext.Logger.Debug("Contingency is disabled for shared printers");
            return false;
        }
        return true;
    }
}
