/*
 * Reinstalls the CUPS backend and registers the notifier again every five minutes until the token
 * is cancelled.
 */
using CalleNix.Domain.Commons.Native;
using Serilog;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace CalleNix.Domain.Features.PrinterMonitoring.CUPS;

public class CupsPrinterChangesMonitor: IPrinterChangesMonitor
{
    private readonly IIppToolsNative ippToolsNative;
    private readonly ICupsBackendInstaller cupsBackendInstaller;

    public CupsPrinterChangesMonitor(IIppToolsNative ippToolsNative, ICupsBackendInstaller cupsBackendInstaller)
    {
        this.cupsBackendInstaller = cupsBackendInstaller;
        this.ippToolsNative = ippToolsNative;
    }

    public async Task StartMonitoring(CancellationToken cToken)
    {
        while(!cToken.IsCancellationRequested)
        {
            try
            {
                cupsBackendInstaller.Install(cToken);
                ippToolsNative.RegisterTorrelioNotifier();
            }
            catch(Exception ex)
            {
                // A failed attempt is only logged, and the loop tries again after the next delay.
                Log.Error(ex, "Failed to start nddnotifier. Billing of jobs and printer changes monitor will be disabled");
            }

            // A cancel during the delay makes Task.Delay throw TaskCanceledException, which ends
            // the loop by propagating to the caller.
            await Task.Delay(TimeSpan.FromMinutes(5), cToken);
        }
    }
}
