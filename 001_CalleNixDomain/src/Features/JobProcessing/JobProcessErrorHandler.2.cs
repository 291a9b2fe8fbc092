/*
 * Turns an exception raised while processing a print job into a JobResult and logs it. It shows
 * the user an alert for blocked jobs and an error pop-up for unrecognized errors. Exception types
 * are checked in order and the first match wins. Anything not matched falls through to the generic
 * error path at the end.
 */
using CalleNix.Domain.Commons.Contexts;
using CalleNix.Domain.Commons.Exceptions;
using CalleNix.Domain.Models;
using CalleNix.Domain.Features.PopUps;

namespace CalleNix.Domain.Features.JobProcessing;

public class JobProcessErrorHandler(IAlertPopUp alertPopUp, IErrorPopUp errorPopUp) : IJobProcessErrorHandler
{
    private readonly IAlertPopUp alertPopUp = alertPopUp;
    private readonly IErrorPopUp errorPopUp = errorPopUp;

    public async Task<JobResult> HandleError(PrintJob job, Exception ex, CancellationToken cToken)
    {
        // Unwraps only one level of AggregateException, so the type checks below see the inner
        // exception; deeper nesting is not unwrapped.
        if (ex is AggregateException && ex.InnerException is not null)
            ex = ex.InnerException;

        if (ex is UserActionException)
        {
            JobContext.Logger.Error(ex, "Error during user action");
            return JobResult.Error;
        }

        if (ex is UserCanceledException)
        {
            JobContext.Logger.Information(ex, "Job canceled by user");
            return JobResult.UserCanceled;
        }

        if (ex is JobBlockedException)
        {
            JobContext.Logger.Information(ex, "Job blocked");
            await alertPopUp.ShowBlockAlert(job, cToken);
            return JobResult.Blocked;
        }
        
        JobContext.Logger.Error(ex, "Error while processing job");
        await errorPopUp.Show(job, ex, cToken);
        return JobResult.Error;
    }
}
