/*
 * Cancels a CUPS job after checking its id. It first deletes the job's temporary billing file and
 * then runs the ServiceDefaults.LpCancel process with "-E -x" and the id. Every failure is logged
 * through JobContext.Logger and is not thrown to the caller.
 */
using System.IO;
using System.Text.RegularExpressions;
using CalleNix.Domain.Commons;
using CalleNix.Domain.Commons.Contexts;
using CalleNix.Domain.Defaults;

namespace CalleNix.Infra.ExternalServices.CUPS;

public class CupsJobDeleter(IFileSystem fileSystem, IUnixProcessCaller unixProcessCaller) : IJobDeleter
{
    private readonly IFileSystem fileSystem = fileSystem;
    private readonly IUnixProcessCaller unixProcessCaller = unixProcessCaller;

    /// <summary>
    /// Allows only letters, digits, '_', '.' and '-'. An id therefore carries no spaces that would
    /// add arguments to the command line, and no slashes that would leave the billing folder.
    /// </summary>
    private static readonly Regex SafeJobIdRx = new("^[A-Za-z0-9_.-]+$");

    public void DeleteJob(string jobId)
    {
        try
        {
            if (string.IsNullOrEmpty(jobId) || !SafeJobIdRx.IsMatch(jobId))
            {
                JobContext.Logger.Error("Invalid job id {0}", jobId);
                return;
            }

            JobContext.Logger.Information("Deleting job {0}", jobId);
            RemoveTemporaryBilling(jobId);
            unixProcessCaller.CallProcess(ServiceDefaults.LpCancel, $"-E -x {jobId}");
        }
        catch (Exception e)
        {
            JobContext.Logger.Error(e, "Error deleting job {0}", jobId);
        }
    }

    private void RemoveTemporaryBilling(string jobId)
    {
        //Now it is safe to delete the temporary billing file.
        var temporaryBillingPath = Path.Combine(ServiceDefaults.LocalSecurePrintBillingFolder, jobId + ".billing");
        // A failed delete is logged here, so the cancel process still runs afterwards.
        try
        {
            fileSystem.DeleteFile(temporaryBillingPath);
        }
        catch (Exception e)
        {
            JobContext.Logger.Error(e, "Error deleting temp billing file {0}", temporaryBillingPath);
        }
    }
}
