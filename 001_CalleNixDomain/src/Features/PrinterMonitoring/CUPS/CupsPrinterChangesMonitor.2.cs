/*
 * Every five minutes until cancelled, installs the CUPS backend and registers the notifier through
 * the native IPP tools. A failure is logged and retried on the next pass, and both steps run again
 * on each pass even after a success.
 */
using CalleNix.Domain.Commons.Native;
using Serilog;

namespace CalleNix.Domain.Features.PrinterMonitoring.CUPS;

public class CupsPrinterChangesMonitor(IIppToolsNative ippToolsNative, ICupsBackendInstaller cupsBackendInstaller)
    : IPrinterChangesMonitor
{
    public async Task StartMonitoring(CancellationToken cToken)
    {
        while (!cToken.IsCancellationRequested)
        {
            try
            {
                //Install and start client to retrieve printer change updates from CUPS;
                cupsBackendInstaller.Install(cToken);
                ippToolsNative.RegisterTorrelioNotifier();
            }
            catch (Exception e)
            {
                Log.Error(e, "Failed to start nddnotifier. Billing of jobs and printer changes monitor will be disabled");
            }

            // When cToken is cancelled during this wait, Task.Delay throws
            // OperationCanceledException, so the method ends with that exception rather than
            // through the loop condition.
            await Task.Delay(TimeSpan.FromMinutes(5), cToken);
        }
    }
}
