/*
 * Limits how an oversized job is accounted. When a job has more pages than the configured maximum,
 * it is archived to a warning folder through the save-spool service while that folder has room.
 * The job is then rewritten in place as a single simplex mono page with one copy.
 */
using System.IO;
using System.Runtime.InteropServices;
using CalleNix.Domain.Commons;
using CalleNix.Domain.Commons.Contexts;
using CalleNix.Domain.Defaults;
using CalleNix.Domain.Models;
using CalleNix.Domain.Features.Settings;
using Serilog;

namespace CalleNix.Domain.Features;

/// <summary>
///  Handles the MaxJobWarning feature
/// </summary>
public class MaxJobWarningFeature : IMaxJobWarningFeature
{
    private readonly ISaveSpool saveSpool;
    private readonly IFileSystem fileSystem;
    private readonly IRuntimeHelper runtimeHelper;

    public MaxJobWarningFeature(ISaveSpool saveSpool, IFileSystem fileSystem, IRuntimeHelper runtimeHelper)
    {
        this.saveSpool = saveSpool;
        this.fileSystem = fileSystem;
        this.runtimeHelper = runtimeHelper;
    }

    public void ExecuteFeature(PrintJob job)
    {
        // Zero or negative MaxPages turns the feature off. Because the comparison below is strict,
        // a job with exactly MaxPages pages is also left alone.
        if (job.Settings.MaxPages <= 0)
        {
            return;
        }

        JobContext.Logger.Information("MaxJobWarning is enabled. Only 1 page will be accounted if the job has more than {0} pages", job.Settings.MaxPages);
        if (job.TotalPages > job.Settings.MaxPages)
        {
            string[] files = fileSystem.GetFiles(ServiceDefaults.MaxJobWarningFolder, "*", SearchOption.TopDirectoryOnly);
            var maxJobWarning = job.Settings.MaxJobWarning;
            if (runtimeHelper.IsOSPlatform(OSPlatform.Windows))
            {
                maxJobWarning *= 2; // Each job is saved as two files on Windows
            }

            // The limit counts files, not jobs. For example, MaxJobWarning 5 on Windows keeps
            // saving until 10 files exist, and any file already in the folder counts toward the
            // limit.
            if (files.Length < maxJobWarning)
            {
                saveSpool.SaveJob(job, ServiceDefaults.MaxJobWarningFolder);
            }

            job.MonoPages = 1;
            job.ColorPages = 0;
            job.Copies = 1;
            job.Duplex = false;
            job.LastPageIsColor = false;
        }
    }
}
