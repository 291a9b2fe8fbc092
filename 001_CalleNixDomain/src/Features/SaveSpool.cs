/*
 * Copies a job's spool data into a destination folder under a timestamped name, creating the
 * folder first if needed. On Windows the spool and shadow files are copied as a pair. Elsewhere
 * the single CUPS PDF is copied and restricted to user read.
 */
using System;
using System.Globalization;
using System.IO;
using System.Runtime.InteropServices;
using CalleNix.Domain.Commons;
using CalleNix.Domain.Commons.Contexts;
using CalleNix.Domain.Models;
using CalleNix.Domain.Features.Settings;

namespace CalleNix.Domain.Features;

public class SaveSpool : ISaveSpool
{
    private readonly IFileSystem fileSystem;
    private readonly IRuntimeHelper runtimeHelper;
    private readonly IChmod chmod;

    public SaveSpool(IFileSystem fileSystem, IRuntimeHelper runtimeHelper, IChmod chmod)
    {
        this.fileSystem = fileSystem;
        this.runtimeHelper = runtimeHelper;
        this.chmod = chmod;
    }

    public void SaveJob(PrintJob job, string destFolder)
    {
        JobContext.Logger.Information("Saving spool file for job {0}", job.JobId);
        // Folder creation sits outside the try block, so a failure here reaches the caller instead
        // of being logged.
        if (!fileSystem.DirectoryExists(destFolder))
        {
            fileSystem.CreateDirectory(destFolder);
        }

        try
        {
            // The name is the local time to the second, then "-job-" and the job id, so two saves
            // of one job within the same second share a path.
            var destFile = DateTime.Now.ToString("yyyy-MM-dd-HH-mm-ss-job-", CultureInfo.InvariantCulture);
            destFile += job.JobId.ToString();
            string destPath = Path.Combine(destFolder, destFile);

            if (runtimeHelper.IsOSPlatform(OSPlatform.Windows))
            {
                fileSystem.Copy(job.GetSPLFileName(), destPath + ".spl", true);
                fileSystem.Copy(job.GetSHDFileName(), destPath + ".shd", true);
            }
            else
            {
                fileSystem.Copy(job.CupsPdfPath, destPath, false);
                chmod.Set(destPath, IChmod.ChmodPermissions.UserRead);
            }
        }
        catch (Exception)
        {
            // Copy and permission errors are logged and swallowed, so callers cannot tell whether
            // the save happened.
            JobContext.Logger.Error("Failed to save spool file for job {0}", job.JobId);
        }
    }
}
