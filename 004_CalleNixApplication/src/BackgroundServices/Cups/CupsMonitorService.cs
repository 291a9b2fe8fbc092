/*
 * Once the host reports it has started, sets the permission mask below on the Unix HTTP socket
 * path, then passes the service's cancellation token to the printer change monitor and returns a
 * completed task.
 */
using Microsoft.Extensions.Hosting;
using CalleNix.Domain.Commons;
using CalleNix.Domain.Defaults;
using CalleNix.Domain.Features.PrinterMonitoring;

namespace CalleNix.Application.BackgroundServices.Cups;

public class CupsMonitorService(IPrinterChangesMonitor printerChangesMonitor, IHostApplicationLifetime applicationLifetime, IChmod chmod) : TorrelioBackgroundService
{
    protected override Task ExecuteInternalAsync(CancellationToken cToken)
    {
        applicationLifetime.ApplicationStarted.Register(() =>
        {
            chmod.Set(ServiceDefaults.UnixHttpSocketPath, IChmod.ChmodPermissions.AllRead | IChmod.ChmodPermissions.AllWrite | IChmod.ChmodPermissions.AllExecute | IChmod.ChmodPermissions.GroupWrite);
        });

        printerChangesMonitor.StartMonitoring(cToken);

        return Task.CompletedTask;
    }
}
