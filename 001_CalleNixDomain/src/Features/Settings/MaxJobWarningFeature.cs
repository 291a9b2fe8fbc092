/*
 * For jobs over the configured MaxPages, saves a copy of the spool to a warning folder while that
 * folder holds fewer files than MaxJobWarning, a limit doubled on Windows. It then cuts the job's
 * accounting down to one simplex mono page and one copy. A MaxPages of zero or less turns this
 * off.
 */
namespace CalleNix.Domain.Features.Settings;
using System.IO;
using Commons;
using Commons.Contexts;
using Defaults;
using Models;

public class MaxJobWarningFeature(ISaveSpool saveSpool, IFileSystem fileSystem, IRuntimeHelper runtimeHelper) : IMaxJobWarningFeature
{
    public void ExecuteFeature(PrintJob job)
    {
        if (job.Settings.MaxPages <= 0)  return;

        JobContext.Logger.Information("MaxJobWarning is enabled. Only 1 page will be accounted if the job has more than {0} pages", job.Settings.MaxPages);

        if (job.TotalPages > job.Settings.MaxPages)
        {
            var currentFiles = fileSystem.GetFiles(ServiceDefaults.MaxJobWarningFolder, "*", SearchOption.TopDirectoryOnly);

            var maxWarningCount = job.Settings.MaxJobWarning;

            if (runtimeHelper.IsOSPlatform(System.Runtime.InteropServices.OSPlatform.Windows))
                maxWarningCount *= 2; 

            // Example: MaxJobWarning 5 on Windows allows saving while fewer than 10 files exist.
            if (currentFiles.Length < maxWarningCount)
                saveSpool.SaveJob(job, ServiceDefaults.MaxJobWarningFolder);

            job.MonoPages = 1;
            job.ColorPages = 0;
            job.Copies = 1;
            job.Duplex = false;
            job.LastPageIsColor = false;
        }
    }
}
