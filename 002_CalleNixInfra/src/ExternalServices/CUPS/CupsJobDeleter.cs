/*
 * Removes a print job by first deleting its temporary billing file and then running the CUPS
 * cancel command for the job; every failure is logged and swallowed, so callers never see an
 * exception.
 */
using CalleNix.Domain.Commons;
using CalleNix.Domain.Commons.Contexts;
using CalleNix.Domain.Defaults;
using System.IO;

namespace CalleNix.Infra.ExternalServices.CUPS;

public class CupsJobDeleter : IJobDeleter
{
    private readonly IFileSystem fileSystem;
    private readonly IUnixProcessCaller unixProcessCaller;

    public CupsJobDeleter(IFileSystem fileSystem, IUnixProcessCaller unixProcessCaller)
    {
        this.fileSystem = fileSystem;
        this.unixProcessCaller = unixProcessCaller;
    }

    public void DeleteJob(string jobId)
    {
        try
        {
            JobContext.Logger.Information("Deleting job {0}", jobId);
            // Runs before cancel and catches its own errors, so a missing billing file does not
            // stop the job from being cancelled.
            RemoveTemporaryBilling(jobId);
            // -E forces an encrypted connection to the scheduler and -x purges the job's files as
            // well.
            unixProcessCaller.CallProcess(
                "/usr/bin/cancel",
                $"-E -x {jobId}"
            );
        }
        catch (Exception ex)
        {
            JobContext.Logger.Error("Error deleting job {0}: {1}", jobId, ex);
        }
    }

    private void RemoveTemporaryBilling(string jobId)
    {
        var file = Path.Combine(ServiceDefaults.LocalSecurePrintBillingFolder, $"{jobId}.billing");
        try
        {
            this.fileSystem.DeleteFile(file);
        }
        catch (Exception ex)
        {
            JobContext.Logger.Error("Error deleting temp billing file {0}: {1}", file, ex);
        }
    }
}
