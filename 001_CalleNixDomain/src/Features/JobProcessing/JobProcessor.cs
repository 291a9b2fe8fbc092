/*
 * Runs a print job through a fixed sequence of processing steps, turns any exception into a
 * JobResult through the error handler, and passes the job to billing in every case. ProcessJob
 * stamps the job and calls ExecuteSteps inside try/catch/finally. The steps share state only
 * through the PrintJob object each of them receives. Some steps return a bool that decides whether
 * later steps run: an OS interop redirect skips every other step, a secure print output hit skips
 * straight to post-processing, and a secure print input or local secure print hit skips the policy
 * and quota check.
 */
using CalleNix.Domain.Commons.Contexts;
using CalleNix.Domain.Commons.Exceptions;
using CalleNix.Domain.Features.JobProcessing.Steps;
using CalleNix.Domain.Features.PopUps;
using CalleNix.Domain.Features.PrintJobBilling;
using CalleNix.Domain.Models;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace CalleNix.Domain.Features.JobProcessing
{
    /// <summary>
    /// Processes print jobs by executing a series of steps, including parsing, authentication, quota checks, and more.
    /// </summary>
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
        private readonly IJobProcessErrorHandler errorHandler;

        /// <summary>
        /// Constructor.
        /// </summary>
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
            IJobProcessErrorHandler errorHandler
        ) {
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
            this.errorHandler = errorHandler;
        }

        /// <summary>
        /// Processes a given print job by executing a series of steps and returns the job result.
        /// </summary>
        /// <param name="job">The print job to be processed.</param>
        /// <param name="cToken">Cancellation token for job processing.</param>
        /// <returns>A JobResult indicating the outcome of the job.</returns>
        public async Task<JobResult> ProcessJob(PrintJob job, CancellationToken cToken)
        {
            // The timestamp is set before any step runs, so it is present even when a step fails
            // or billing runs after an error.
            job.TimeAtProcessing = DateTime.Now;

            try
            {
                await ExecuteSteps(job, cToken);
                return JobResult.Success;
            }
            catch (Exception ex)
            {
                // The handler's result replaces Success, and the finally block still runs
                // afterwards.
                return await errorHandler.HandleError(job, ex, cToken);
            }
            finally
            {
                // Billing runs on success, on error and on the redirect path alike, and also when
                // the error handler itself throws.
                billingFeature.DoBilling(job);
            }
        }

        /// <summary>
        /// Executes all steps required to process a print job.
        /// </summary>
        private async Task ExecuteSteps(PrintJob job, CancellationToken cToken)
        {
            JobContext.Logger.Debug("Processing job");

            // A true result means the job is redirected to the print server. This return also
            // skips post-processing, although ProcessJob still bills the job.
            if (osInteropStep.ExecuteStep(job, cToken))
            {
                JobContext.Logger.Debug("The processing will be redirected to the print server");
                return;
            }

            // When the secure print output step handles the job, the whole inner block is skipped
            // and only post-processing follows.
            if (!await securePrintOutputStep.ExecuteStep(job, cToken))
            {
                // These steps run in order on the same job, and any exception aborts the rest and
                // reaches the error handler.
                await connectionTestStep.ExecuteStep(job, cToken);
                parserStep.ExecuteStep(job, cToken);
                await authenticationStep.ExecuteStep(job, cToken);
                await postAuthStep.ExecuteStep(job, cToken);
                await chargebackStep.ExecuteStep(job, cToken);
                // Because of short-circuit evaluation, the local secure print step runs only when
                // the secure print input step returns false. Policy and quota checks run only when
                // both return false.
                if (!await securePrintInputStep.ExecuteStep(job, cToken) &&
                    !await localSecurePrintStep.ExecuteStep(job, cToken))
                {
                    await policyAndQuotasStep.ExecuteStep(job, cToken);
                }
            }

            // Post-processing is reached on every path except the redirect above.
            await postProcessStep.ExecuteStep(job, cToken);
            JobContext.Logger.Debug("Finished processing job");
        }
    }
}
