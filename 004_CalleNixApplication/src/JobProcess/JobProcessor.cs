/*
 * Runs one print job through a fixed sequence of steps and turns the outcome into a JobResult.
 * ProcessJob stamps the processing time and hands off to ExecuteSteps. If anything throws, the
 * error handler produces the result. Billing runs in a finally block, so it happens whether the
 * steps succeed, redirect or throw. ExecuteSteps first tries two redirect steps and stops as
 * Redirected when either returns true. Otherwise, unless the secure-print output step returns
 * true, it runs the preparation chain and then exactly one of input retention, local retention or
 * policy and quotas. The post-process step runs on every path that is not redirected.
 */
using CalleNix.Domain.Commons.Contexts;
using CalleNix.Domain.Features.JobProcessing;
using CalleNix.Domain.Features.JobProcessing.Steps;
using CalleNix.Domain.Features.PrintJobBilling;
using CalleNix.Domain.Models;

namespace CalleNix.Application.JobProcess;

public class JobProcessor : IJobProcessor
{
    private readonly IBillingFeature billingFeature;
    private readonly IAuthenticationStep authenticationStep;
    private readonly IChargebackStep chargebackStep;
    private readonly ISecurePrintInputStep securePrintInputStep;
    private readonly ISecurePrintOutputStep securePrintOutputStep;
    private readonly ILocalSecurePrintStep localSecurePrintStep;
    private readonly IPostProcessStep postProcessStep;
    private readonly IParserStep parserStep;
    private readonly IPolicyAndQuotasStep policyAndQuotasStep;
    private readonly IPostAuthStep postAuthStep;
    private readonly IOsInteropStep osInteropStep;
    private readonly IConnectionTestStep connectionTestStep;
    private readonly IVirtualQueuesStep virtualQueuesStep;
    private readonly IJobProcessErrorHandler errorHandler;

    public JobProcessor(
        IParserStep parserStep,
        IPolicyAndQuotasStep policyAndQuotasStep,
        IBillingFeature billingFeature,
        IAuthenticationStep authenticationStep,
        IChargebackStep chargebackStep,
        ISecurePrintInputStep securePrintInputStep,
        ISecurePrintOutputStep securePrintOutputStep,
        ILocalSecurePrintStep localSecurePrintStep,
        IPostProcessStep postProcessStep,
        IPostAuthStep postAuthStep,
        IOsInteropStep osInteropStep,
        IConnectionTestStep connectionTestStep,
        IVirtualQueuesStep virtualQueuesStep,
        IJobProcessErrorHandler errorHandler)
    {
        this.parserStep = parserStep;
        this.policyAndQuotasStep = policyAndQuotasStep;
        this.billingFeature = billingFeature;
        this.authenticationStep = authenticationStep;
        this.chargebackStep = chargebackStep;
        this.securePrintInputStep = securePrintInputStep;
        this.securePrintOutputStep = securePrintOutputStep;
        this.localSecurePrintStep = localSecurePrintStep;
        this.postProcessStep = postProcessStep;
        this.postAuthStep = postAuthStep;
        this.osInteropStep = osInteropStep;
        this.connectionTestStep = connectionTestStep;
        this.virtualQueuesStep = virtualQueuesStep;
        this.errorHandler = errorHandler;
    }

    public async Task<JobResult> ProcessJob(PrintJob job, CancellationToken cToken)
    {
        // Stored as local time, not UTC.
        job.TimeAtProcessing = DateTime.Now;
        var result = JobResult.Success;

        try
        {
            result = await ExecuteSteps(job, cToken);
        }
        catch (Exception e)
        {
            // The handler's result replaces the step result. The finally block bills only after
            // the awaited handler has finished.
            return await errorHandler.HandleError(job, e, cToken);
        }
        finally
        {
            // Runs on the success, redirect and error paths alike. A redirected job is billed here
            // even though post-processing was skipped.
            billingFeature.DoBilling(job);
        }

        return result;
    }

    private async Task<JobResult> ExecuteSteps(PrintJob job, CancellationToken cToken)
    {
        JobContext.Logger.Debug("Processing job");

        // Virtual queues are checked before everything else. The null-forgiving access relies on
        // the step having set MappedVirtualQueue whenever it returns true.
        if (await virtualQueuesStep.ExecuteStep(job, cToken))
        {
            JobContext.Logger.Debug("The job has been redirected to the public server: {0}", job.MappedVirtualQueue!.ServerAddress);
            return JobResult.Redirected;
        }

        // This is the only synchronous redirect check. A true result also skips post-processing.
        if (osInteropStep.ExecuteStep(job, cToken))
        {
            JobContext.Logger.Debug("The job has been redirected to the print server");
            return JobResult.Redirected;
        }

        // A true result means the output step handled the job. The whole preparation chain is then
        // skipped, and only post-processing follows.
        if (!await securePrintOutputStep.ExecuteStep(job, cToken))
        {
            // These five steps run in this fixed order. Parsing and the later steps see whatever
            // the connection test left on the job.
            await connectionTestStep.ExecuteStep(job, cToken);
            parserStep.ExecuteStep(job, cToken);
            await authenticationStep.ExecuteStep(job, cToken);
            await postAuthStep.ExecuteStep(job, cToken);
            await chargebackStep.ExecuteStep(job, cToken);

            // The three branches are exclusive. A job retained in the print queue or retained
            // locally never reaches the policy and quotas step.
            if (await securePrintInputStep.ExecuteStep(job, cToken))
            {
                // Job has been retained in the Print Queue
            }
            else if (await localSecurePrintStep.ExecuteStep(job, cToken))
            {
                // Job has been retained locally
            }
            else
            {
                await policyAndQuotasStep.ExecuteStep(job, cToken);
            }
        }

        // Reached on both the output-handled path and the full chain.
        await postProcessStep.ExecuteStep(job, cToken);

        JobContext.Logger.Debug("Finished processing job");
        return JobResult.Success;
    }
}
