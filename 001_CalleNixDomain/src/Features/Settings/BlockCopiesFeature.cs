/*
 * Blocks a print job whose copy count exceeds the configured copy limit. The job's policies are
 * marked as denied and a blocking exception is thrown, so the caller stops processing the job.
 */
using CalleNix.Domain.Commons.Contexts;
using CalleNix.Domain.Commons.Exceptions;
using CalleNix.Domain.Models;

namespace CalleNix.Domain.Features.Settings; 

public class BlockCopiesFeature : IBlockCopiesFeature {
    public void ExecuteFeature(PrintJob job) {
        // A limit of zero or less turns the check off. With a limit of 10, a job with 10 copies
        // passes and a job with 11 is blocked.
        if (job.Settings.BlockCopies <= 0) {
            return;
        }
        
        // feature is enabled        
        JobContext.Logger.Information("BlockCopies feature is enabled. Jobs with more than {0} copies will be blocked", job.Settings.BlockCopies);

        // job > limit
        if (job.Copies > job.Settings.BlockCopies) {
            job.Policies.CancellationId = 0;
            job.Policies.PolicyAllowance = PolicyAllowance.Denied;
            // Existing alerts are cleared first, so the copy-limit alert with the limit value is
            // the only message left on the job.
            job.Policies.AlertMessages.Clear();
            job.Policies.AlertMessages.Add($"@@CopyLimitExceeded,'{job.Settings.BlockCopies}'");
            throw new JobBlockedException("Job has been blocked by the BlocKCopies feature");
        }
    }
}
