/*
 * Handles a release-side request to delete a locally held job by logging it and passing the job
 * id, as text, to the job deleter.
 */
using CalleNix.Domain.Commons;
using Serilog;
using System.Threading;
using System.Threading.Tasks;

namespace CalleNix.Domain.Features.SecurePrint
{
    public class DeletedLocalJobProcessor : IDeletedLocalJobProcessor
    {
        private readonly IJobDeleter jobDeleter;

        public DeletedLocalJobProcessor(IJobDeleter jobDeleter)
        {
            this.jobDeleter = jobDeleter;
        }

        public Task Process(Models.ReleaserModels.DeleteJobApiInput input, CancellationToken cToken)
        {
            Log.Information("Deletion of print job {0} has been requested by TORRELIO Print Releaser", input.JobId);
            jobDeleter.DeleteJob(input.JobId.ToString());
            // The deletion runs synchronously, so an already completed task is returned.
            return Task.CompletedTask;
        }
    }
}
