/*
 * Keeps two Windows spooler monitors, one for USB and one for network printers, running alongside
 * a print processor installation, and restarts that set whenever the failure monitor reports a
 * failure. Each pass first restarts the spooler while it is marked failed, starts the three tasks,
 * waits for a failure, cancels the pass's own token and waits for the tasks before looping. A
 * separate loop reinstalls the print processor on all printers every 30 seconds for the service's
 * lifetime.
 */
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Options;
using CalleNix.Domain.Commons;
using CalleNix.Domain.Features.JobProcessing;
using CalleNix.Domain.Features.PrinterMonitoring;
using CalleNix.Domain.Features.PrinterMonitoring.Sync;
using CalleNix.Domain.Features.PrinterMonitoring.WinSpool;
using CalleNix.Domain.Models.Settings;
using CalleNix.Infra.ExternalServices.WinServices;
using CalleNix.Infra.ExternalServices.WinSpool;
using CalleNix.Infra.ExternalServices.WinSpool.Monitors;
using CalleNix.Infra.ExternalServices.WinSpool.PrintProcessors;
using Serilog;

namespace CalleNix.Application.BackgroundServices.Windows;

public class WinSpoolMonitorService(IWinJobNotificationProcessor winJobNotificationProcessor,
                                    IJobCancel jobCancel,
                                    IWinJobGetter winJobGetter,
                                    IWinSpoolFailureMonitor failureMonitor,
                                    IPrinterLister printerLister,
                                    IPartialPrinterSync partialPrinterSync,
                                    IRemovedPrintersSync removedPrintersSync,
                                    IHostApplicationLifetime lifetime,
                                    IOptionsMonitor<AgentSettings> agentSettings,
                                    IWinPrintProcessorInstaller winPrintProcessorInstaller) : TorrelioBackgroundService
{
    protected override async Task ExecuteInternalAsync(CancellationToken cToken)
    {
        // Not awaited: this loop runs independently of the monitor passes and ends through the
        // cancellation thrown by its delay.
        Task.Run(() => ConfigurePrintersOnBackground(cToken));

        while (!cToken.IsCancellationRequested)
        {
            // Per-pass source, cancelled by the outer token through the registration or after a
            // failure; only the installer task receives its token, while both monitors receive
            // cToken.
            var cSource = new CancellationTokenSource();
            var tokenCb = cToken.Register(() => cSource.Cancel());
            try
            {
                await StartSpooler(cToken);
                Log.Information("Starting Windows Spooler monitor");
                Task[] tasks =
                [
                    Task.Run(() =>
                    {
                        new WinPrinterChangesMonitor(winJobNotificationProcessor,
                                                     failureMonitor,
                                                     printerLister,
                                                     partialPrinterSync,
                                                     removedPrintersSync,
                                                     winPrintProcessorInstaller,
                                                     agentSettings,
                                                     PrinterMonitorTypes.Usb)
                            .DoMonitor(cToken);
                    }),
                    Task.Run(() =>
                    {
                        new WinPrinterChangesMonitor(winJobNotificationProcessor,
                                                     failureMonitor,
                                                     printerLister,
                                                     partialPrinterSync,
                                                     removedPrintersSync,
                                                     winPrintProcessorInstaller,
                                                     agentSettings,
                                                     PrinterMonitorTypes.Network)
                            .DoMonitor(cToken);
                    }),
                    Task.Run(() => winPrintProcessorInstaller.InstallOnAllPrinters(cSource.Token))
                ];

                // The pass stays here until the failure monitor's wait completes.
                await failureMonitor.WaitUntilFailure(cToken);

                await cSource.CancelAsync();
                // A faulted task surfaces as an AggregateException, which the catch logs before
                // the next pass starts.
                Task.WaitAll(tasks);
            }
            catch (Exception e)
            {
                Log.Error(e, "Error monitoring Windows Spooler");
            }
            finally
            {
                // The registration is disposed first so the outer token can no longer call Cancel
                // on the source once it is disposed.
                await tokenCb.DisposeAsync();
                await cSource.CancelAsync();
                cSource.Dispose();
            }
        }
        Log.Debug("WinSpoolMonitorService stopped");
    }

    private async Task ConfigurePrintersOnBackground(CancellationToken cToken)
    {
        // Installation errors are logged and retried after the delay.
        while(!cToken.IsCancellationRequested)
        {
            try
            {
                await winPrintProcessorInstaller.InstallOnAllPrinters(cToken);
            }
            catch (Exception e)
            {
                Log.Error(e, "Error configuring printers");
            }

            await Task.Delay(TimeSpan.FromSeconds(30), cToken);
        }
    }

    /// <summary>
    /// Returns at once when the spooler is not marked failed; otherwise requests a restart
    /// repeatedly, logging each failure, until the monitor clears or cancellation is requested.
    /// </summary>
    private async Task StartSpooler(CancellationToken cToken)
    {
        while (failureMonitor.IsFailed() && !cToken.IsCancellationRequested)
        {
            try
            {
                Log.Error("Windows Spooler is not working. Trying to restart it");
                await new WinServiceManager(lifetime).RestartSpoolerService(cToken);
            }
            catch (Exception e)
            {
                Log.Error(e, "Failed to start Windows Spooler");
            }
        }
    }
}
