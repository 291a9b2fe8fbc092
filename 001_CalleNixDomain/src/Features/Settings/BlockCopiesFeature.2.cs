/*
 * Blocks a print job whose copy count is above the configured BlockCopies limit. A zero or
 * negative limit turns the check off. Otherwise an over-limit job gets Denied policies with a
 * single copy-limit alert, and a JobBlockedException stops further processing.
 */
using CalleNix.Domain.Commons.Contexts;
using CalleNix.Domain.Commons.Exceptions;
using CalleNix.Domain.Defaults;
using CalleNix.Domain.Models;

namespace CalleNix.Domain.Features.Settings
{
    public class BlockCopiesFeature : IBlockCopiesFeature
    {
        public void ExecuteFeature(PrintJob job)
        {
            var maxCopies = job.Settings.BlockCopies;
            if (maxCopies <= 0)
                return;

            JobContext.Logger.Information("BlockCopies feature is enabled. Jobs with more than {0} copies will be blocked", job.Settings.BlockCopies);

            // With a limit of 5, a job of 5 copies passes and a job of 6 is blocked.
            if (job.Copies > job.Settings.BlockCopies)
            {
                job.Policies.CancellationId = 0;
                job.Policies.PolicyAllowance = PolicyAllowance.Denied;
                job.Policies.AlertMessages.Clear();
                job.Policies.AlertMessages.Add($"{GlobalizationConstants.CopyLimitExceeded},'{job.Settings.BlockCopies}'");

                throw new JobBlockedException("Job has been blocked by the BlocKCopies feature");
            }
        }
    }
}
