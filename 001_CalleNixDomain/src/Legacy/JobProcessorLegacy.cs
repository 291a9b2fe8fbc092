/*
 * Runs one print job through a fixed sequence of processing steps and always records billing
 * afterwards. ProcessJobLegacy stamps the processing time and calls ExecuteSteps. Any exception
 * from the steps, including the user-cancel check, is passed to the error handler, which supplies
 * the returned result. The finally block runs billing on every path, even when the error handler
 * itself throws.
 */
using CalleNix.Domain.Commons.Contexts;
using CalleNix.Domain.Commons.Exceptions;
using CalleNix.Domain.Features.JobProcessing;
using CalleNix.Domain.Features.JobProcessing.Steps;
using CalleNix.Domain.Features.PrintJobBilling;
using CalleNix.Domain.Models;

namespace CalleNix.Domain.Legacy;

public class JobProcessorLegacy : IJobProcessorLegacy
{
    private readonly IJobProcessErrorHandler errorHandler;
    private readonly ISecurePrintInputStep securePrintInputStep;
    private readonly IConversionStep conversionStep;
    private readonly IBillingFeature billingFeature;
    private readonly IPostAuthStep postAuthStep;
    private readonly IPostProcessStep postProcessStep;

    public JobProcessorLegacy(
        IJobProcessErrorHandler errorHandler,
        ISecurePrintInputStep securePrintInputStep,
        IConversionStep conversionStep,
        IBillingFeature billingFeature,
        IPostAuthStep postAuthStep,
        IPostProcessStep postProcessStep)
    {
        this.errorHandler = errorHandler;
        this.securePrintInputStep = securePrintInputStep;
        this.conversionStep = conversionStep;
        this.billingFeature = billingFeature;
        this.postAuthStep = postAuthStep;
        this.postProcessStep = postProcessStep;
    }

    public async Task<JobResult> ProcessJobLegacy(PrintJob job, CancellationToken cToken)
    {
        // Local wall-clock time, set before any step runs so the error handler and billing can
        // both see it.
        job.TimeAtProcessing = DateTime.Now;
        try
        {
            return await ExecuteSteps(job, cToken);
        }
        catch (Exception e)
        {
            // Catches every exception type, so UserCanceledException and cancellation from cToken
            // also end up here rather than propagating.
            return await errorHandler.HandleError(job, e, cToken);
        }
        finally
        {
            billingFeature.DoBilling(job);
        }
    }

    private async Task<JobResult> ExecuteSteps(PrintJob job, CancellationToken cToken)
    {
        // Any positive CancellationId, or the legacy flag, ends the job before any step runs; the
        // throw is routed to the error handler.
        if (job.Policies.CancellationId > 0 || job.IsLegacyCancellation)
            throw new UserCanceledException("Legacy job canceled by user");

        JobContext.Logger.Debug("Processing Legacy job");
        
        await postAuthStep.ExecuteStep(job, cToken);
        // Conversion runs only when the secure-print step returns false; a true result skips it
        // and goes straight to post-processing.
        if (!await securePrintInputStep.ExecuteStep(job, cToken))
            await conversionStep.ExecuteStep(job, cToken);

        await postProcessStep.ExecuteStep(job, cToken);

        JobContext.Logger.Debug("Finished processing legacy job");

        return JobResult.Success;
    }
}
