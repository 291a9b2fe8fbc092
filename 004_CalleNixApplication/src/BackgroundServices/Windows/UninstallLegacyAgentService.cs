/*
 * Tries to uninstall the legacy agent once an hour until cancelled; any exception from the
 * uninstaller is logged and the attempt repeats on the next pass.
 */
using CalleNix.Domain.Commons;
using CalleNix.Infra.ExternalServices.Msi;
using Serilog;

namespace CalleNix.Application.BackgroundServices.Windows;

public class UninstallLegacyAgentService : TorrelioBackgroundService
{
    protected override async Task ExecuteInternalAsync(CancellationToken cToken)
    {
        while (!cToken.IsCancellationRequested)
        {
            try
            {
                LegacyAgentUninstaller.UninstallLegacyAgent();
            }
            catch (Exception ex)
            {
                Log.Error(ex, "An error occurred while uninstalling the legacy agent.");
            }
            await Task.Delay(TimeSpan.FromHours(1), cToken);
        }
    }
}
