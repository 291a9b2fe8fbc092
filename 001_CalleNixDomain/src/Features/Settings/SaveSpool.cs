/*
 * Copies a job's spool data into a keep folder under a name built from the local time and the job
 * id. On Windows the SPL and SHD files are copied; elsewhere the CUPS PDF is copied and then set
 * to user read only. Copy failures are logged and swallowed, but the folder is created outside the
 * try, so a failure there reaches the caller.
 */
using CalleNix.Domain.Commons;
using CalleNix.Domain.Commons.Contexts;
using CalleNix.Domain.Models;
using System.Globalization;
using System.Runtime.InteropServices;

namespace CalleNix.Domain.Features.Settings
{
    public class SaveSpool : ISaveSpool
    {
        public SaveSpool(IFileSystem fileSystem, IRuntimeHelper runtimeHelper, IChmod chmod)
        {
            this.fileSystem = fileSystem;
            this.runtimeHelper = runtimeHelper;
            this.chmod = chmod;
        }

        public void SaveJob(PrintJob job, string destFolder)
        {
            JobContext.Logger.Information("Saving spool file for job {0}", job.JobId);

            if (!fileSystem.DirectoryExists(destFolder))
            {
                fileSystem.CreateDirectory(destFolder);
            }

            try
            {
                // Invariant culture fixes the digits and separators. At 13:05:09, job 42 gets a
                // name ending in -13-05-09-job-42, and two saves of one job in the same second get
                // the same name.
                string sfx = DateTime.Now.ToString("yyyy-MM-dd-HH-mm-ss-job-", CultureInfo.InvariantCulture);
                sfx += job.JobId.ToString();
                var file = Path.Combine(destFolder, sfx);

                if (runtimeHelper.IsOSPlatform(OSPlatform.Windows))
                {
                    fileSystem.Copy(job.GetSPLFileName(), file + ".spl", true);
                    fileSystem.Copy(job.GetSHDFileName(), file + ".shd", true);
                }
                else
                {
                    fileSystem.Copy(job.CupsPdfPath, file, false);
                    chmod.Set(file, IChmod.ChmodPermissions.UserRead);
                }
            }
            catch (Exception)
            {
                JobContext.Logger.Error("Failed to save spool file for job {0}", job.JobId);
            }
        }

        private readonly IFileSystem fileSystem;
        private readonly IRuntimeHelper runtimeHelper;
        private readonly IChmod chmod;
    }
}
