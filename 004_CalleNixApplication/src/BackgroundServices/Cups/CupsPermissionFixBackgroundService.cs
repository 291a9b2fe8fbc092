/*
 * Every minute until cancelled, sets a fixed permission mask on each top-level file in the CUPS
 * backends and filters directories and, on macOS only, on three fixed agent binaries. Each batch
 * catches and logs its own exceptions, so a failure waits for the next pass instead of ending the
 * loop.
 */
using System.Runtime.InteropServices;
using CalleNix.Domain.Commons;
using CalleNix.Domain.Defaults;
using Serilog;

namespace CalleNix.Application.BackgroundServices.Cups;

public class CupsPermissionFixBackgroundService(IFileSystem fs, IChmod chmod, IRuntimeHelper runtimeHelper) : TorrelioBackgroundService
{
    /// <summary>
    /// Read and execute for everyone plus read and write for the owner, shared by both batches.
    /// </summary>
    private static IChmod.ChmodPermissions desiredPerms = IChmod.ChmodPermissions.AllRead | IChmod.ChmodPermissions.AllExecute | IChmod.ChmodPermissions.UserReadAndWrite;
    protected override async Task ExecuteInternalAsync(CancellationToken cToken)
    {
        while (!cToken.IsCancellationRequested)
        {
            FixCupsOriginalFilesPerms();

            if (runtimeHelper.IsOSPlatform(OSPlatform.OSX))
            {
                FixTorrelioMacOSFilesPerms();
            }
            // Cancellation during the wait ends the loop by throwing rather than through the while
            // check.
            await Task.Delay(TimeSpan.FromMinutes(1), cToken);
        }
    }

    private void FixCupsOriginalFilesPerms()
    {
        // One try covers the whole batch, so a failing listing or chmod skips every file after it
        // until the next minute.
        try
        {
            var generalFiles = fs.GetFiles(ServiceDefaults.BackendsPath, "*", SearchOption.TopDirectoryOnly);
            var filtersFiles = fs.GetFiles(ServiceDefaults.FiltersPath, "*", SearchOption.TopDirectoryOnly);

            var files = new List<string>(generalFiles.Length + filtersFiles.Length);

            files.AddRange(generalFiles);
            files.AddRange(filtersFiles);

            foreach (var file in files)
            {
                chmod.Set(file, desiredPerms);
            }
        }
        catch (Exception e)
        {
            Log.Error(e, "Error fixing CUPS original files permissions");
        }
    }

    private void FixTorrelioMacOSFilesPerms()
    {
        try
        {
            chmod.Set("/opt/torrelio-print-agent/bin/native/torrelio-backend", desiredPerms);
            chmod.Set("/opt/torrelio-print-agent/bin/native/torrelio-filter", desiredPerms);
            chmod.Set("/opt/torrelio-print-agent/bin/native/torrelio-notifier", desiredPerms);
        }
        catch (Exception e)
        {
            Log.Error(e, "Error fixing TORRELIO files permissions");
        }
    }
}
