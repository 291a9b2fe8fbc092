/*
 * Housekeeping for locally retained jobs, driven by a job list that the caller supplies. One pass
 * deletes each job that the expiration validator reports as expired. The other removes temp
 * conversion files whose names carry a number that matches no retained job's id. The file sweep
 * does nothing on Windows or when the temp folder does not exist.
 */
using CalleNix.Domain.Commons;
using CalleNix.Domain.Defaults;
using CalleNix.Domain.Models;
using Serilog;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;

namespace CalleNix.Domain.Features.SecurePrint
{
    public class ExpiredJobsHelper : IExpiredJobsHelper
    {
        private readonly IFileSystem fileSystem;
        private readonly IJobExpirationValidator jobExpirationValidator;
        private readonly IJobDeleter jobDeleter;
        private readonly IRuntimeHelper runtimeHelper;

        public ExpiredJobsHelper(IFileSystem fileSystem, IJobExpirationValidator jobExpirationValidator, IJobDeleter jobDeleter, IRuntimeHelper runtimeHelper)
        {
            this.jobExpirationValidator = jobExpirationValidator;
            this.jobDeleter = jobDeleter;
            this.runtimeHelper = runtimeHelper;
            this.fileSystem = fileSystem;
        }

        public void ExpireOldRetainedJobs(List<PrintJob> retainedJobs)
        {
            retainedJobs.ForEach(HandleExpiredBilling);
        }

        public void RemoveOrphanedTempFiles(List<PrintJob> retainedJobs)
        {
            if (this.runtimeHelper.IsOSPlatform(OSPlatform.Windows) || !fileSystem.DirectoryExists(ServiceDefaults.TempConversionFolder))
                return;

            var tempFiles = this.fileSystem.GetFiles(ServiceDefaults.TempConversionFolder, "*.*", SearchOption.AllDirectories);

            foreach (var file in tempFiles)
            {
                var fileName = Path.GetFileName(file);
                // Only the first run of digits in the file name is used as the job id:
                // "job_1234_p2.pdf" yields "1234", and the file is deleted unless a retained job
                // has JobId "1234". Files whose names contain no digits are kept.
                var filePattern = new Regex("[0-9]+");
                var match = filePattern.Match(fileName);

                if (match.Success)
                {
                    var jobId = match.ToString();
                    if (!retainedJobs.Exists(j => j.JobId == jobId))
                        this.fileSystem.DeleteFile(file);
                }
            }
        }

        /// <summary>
        /// Jobs that are not expired are left alone; an expired job is deleted by its id.
        /// </summary>
        private void HandleExpiredBilling(PrintJob job)
        {
            if (this.jobExpirationValidator.IsExpired(job))
            {
                Log.Information("Job {0} is expired", job.JobId);
                this.jobDeleter.DeleteJob(job.JobId);
            }
        }
    }
}
