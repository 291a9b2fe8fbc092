/*
 * Cleans up after locally retained jobs in two ways. Expired jobs lose their billing and encrypted
 * job files and are removed from the releaser's catalog. Temporary conversion files whose numeric
 * id matches no retained job are deleted. Whether a job is expired is decided by the injected
 * validator.
 */
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using Microsoft.Extensions.Options;
using CalleNix.Domain.Commons;
using CalleNix.Domain.Defaults;
using CalleNix.Domain.ExternalServices.Releaser;
using CalleNix.Domain.Models;
using Serilog;
using IFileSystem = CalleNix.Domain.Commons.IFileSystem;

namespace CalleNix.Domain.Features.SecurePrint.LocalSecurePrint;

public class ExpiredJobsHelper(
    IFileSystem fileSystem,
    IJobExpirationValidator jobExpirationValidator,
    IRuntimeHelper runtimeHelper,
    ITorrelioPrintReleaser torrelioPrintReleaser)
    : IExpiredJobsHelper
{
    public async Task ExpireOldRetainedJobsAsync(List<PrintJob> retainedJobs, CancellationToken cToken)
    {
        // At most two jobs are handled at once, and a cancelled token stops new jobs from starting
        // and surfaces from the await as an OperationCanceledException.
        ParallelOptions parallelOptions = new()
        {
            MaxDegreeOfParallelism = 2,
            CancellationToken = cToken,
        };

        await Parallel.ForEachAsync(retainedJobs, parallelOptions, async (job, ct) =>
        {
            if (!jobExpirationValidator.IsExpired(job))
            {
                return;
            }

            var localRetentionId = job.SecurePrint.LocalRetentionId;
            Log.Information("Job {0} is expired, local files will be removed", localRetentionId);

            // Local files go first; a failure there is logged and swallowed, so the catalog
            // removal still runs for that job.
            HandleExpiredBillingFiles(localRetentionId);
            await torrelioPrintReleaser.RemoveLocalJobFromCatalog(job, ct);
        });
    }

    public void RemoveOrphanedTempFiles(List<PrintJob> retainedJobs)
    {
        // On Windows, or when the temp folder is absent, the method returns without touching
        // anything.
        if (runtimeHelper.IsOSPlatform(OSPlatform.Windows)
            || !fileSystem.DirectoryExists(ServiceDefaults.TempConversionFolder))
        {
            return;
        }

        string[] tempFiles = fileSystem.GetFiles(ServiceDefaults.TempConversionFolder, "*.*", SearchOption.AllDirectories);
        foreach (string tempFile in tempFiles)
        {
            string fileName = Path.GetFileName(tempFile);
            // Takes the first run of digits in the file name as the job id, e.g. "job00042_p1.pdf"
            // yields "00042", which must equal a retained job's JobId string exactly, leading
            // zeros included; files with no digits are always kept.
            Regex pattern = new Regex("[0-9]+");
            Match match = pattern.Match(fileName);
            if (match.Success)
            {
                string jobId = match.ToString();
                if (!retainedJobs.Exists(j => j.JobId == jobId))
                {
                    fileSystem.DeleteFile(tempFile);
                }
            }
        }
    }

    /// <summary>
    /// The billing file is deleted before the job file, so if that first delete throws, the job
    /// file is left and the error is only logged.
    /// </summary>
    private void HandleExpiredBillingFiles(string localRetentionId)
    {
        try
        {
            string billingFile = Path.Combine(ServiceDefaults.LocalSecurePrintBillingFolder,
                localRetentionId + ".billing");
            fileSystem.DeleteFile(billingFile);

            string jobFile = Path.Combine(ServiceDefaults.LocalSecurePrintBillingFolder, localRetentionId + ".job");
            fileSystem.DeleteFile(jobFile);
        }
        catch (Exception e)
        {
            Log.Error(e, "Failed to delete local files for expired job {0}", localRetentionId);
        }
    }
}
