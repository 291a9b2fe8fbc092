using CalleNix.Domain.Commons.Contexts;
using CalleNix.Domain.Commons.Exceptions;
using CalleNix.Domain.Features.PopUps;
using CalleNix.Domain.Models;

namespace CalleNix.Domain.Features.JobProcessing
{
    /// <summary>
    /// Handles errors that occur during job processing.
    /// </summary>
    public class JobProcessErrorHandler : IJobProcessErrorHandler
    {
        private readonly IAlertPopUp alertPopUp;
        private readonly IErrorPopUp errorPopUp;

        public JobProcessErrorHandler(IAlertPopUp alertPopUp, IErrorPopUp errorPopUp)
        {
            this.alertPopUp = alertPopUp;
            this.errorPopUp = errorPopUp;
        }

        /// <summary>
        /// Handles an exception that occurred during job processing and returns a JobResult.
        /// </summary>
        /// <param name="job">The print job being processed.</param>
        /// <param name="ex">The exception that was thrown.</param>
        /// <param name="cToken">Cancellation token.</param>
        /// <returns>A JobResult indicating the outcome of the job.</returns>
        public async Task<JobResult> HandleError(PrintJob job, Exception ex, CancellationToken cToken)
        {
            // Unwrap AggregateException if inner exception exists
            if (ex is AggregateException aggregateException && ex.InnerException != null)
            {
                // Only one level is unwrapped. With no inner exception the AggregateException
                // itself is handled.
                ex = aggregateException.InnerException;
            }

            switch (ex)
            {
                // These are logged as errors but get no popup.
                case UserActionException:
                    JobContext.Logger.Error(ex,"Error during user action");
                    return JobResult.Error;
                case UserCanceledException:
                    // A user cancellation shows no popup and has its own result.
                    JobContext.Logger.Information(ex, "Job canceled by user");
                    return JobResult.UserCanceled;
                case JobBlockedException:
                    JobContext.Logger.Information(ex, "Job blocked");
                    // The result is returned only after the popup task completes.
                    await alertPopUp.ShowBlockAlert(job, cToken);
                    return JobResult.Blocked;
                default:
                    JobContext.Logger.Error(ex, "Error while processing job");
                    // Any other exception shows the generic error popup and counts as an error.
                    await errorPopUp.Show(job, ex, cToken);
                    return JobResult.Error;
            }
        }
    }
}
