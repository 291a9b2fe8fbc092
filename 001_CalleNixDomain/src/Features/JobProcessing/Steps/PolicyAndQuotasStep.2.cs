using CalleNix.Domain.Commons.Contexts;
using CalleNix.Domain.ExternalServices.Host;
using CalleNix.Domain.Features.Policies;
using CalleNix.Domain.Features.PopUps;
using CalleNix.Domain.Features.Settings;
using CalleNix.Domain.Models;

namespace CalleNix.Domain.Features.JobProcessing.Steps
{
    /// <summary>
    /// Represents a step that evaluates printing policies and quotas before executing the print job.
    /// </summary>
    public class PolicyAndQuotasStep : IPolicyAndQuotasStep
    {
        private readonly IHostPrintCall hostPrintCall;
        private readonly IConversionStep conversionStep;
        private readonly IAlertPopUp alertPopUp;
        private readonly IOfflineModeHandler offlineModeHandler;

        /// <summary>
        /// Initializes the instance with dependencies for handling print calls,
        /// conversion, alerts, and offline mode management.
        /// </summary>
        /// <param name="hostPrintCall">Service to perform host print calls.</param>
        /// <param name="conversionStep">Service to perform conversion steps after policy evaluation.</param>
        /// <param name="alertPopUp">Service to display alert popups when needed.</param>
        /// <param name="offlineModeHandler">Service to handle offline mode scenarios.</param>
        public PolicyAndQuotasStep(
            IHostPrintCall hostPrintCall,
            IConversionStep conversionStep,
            IAlertPopUp alertPopUp,
            IOfflineModeHandler offlineModeHandler)
        {
            this.hostPrintCall = hostPrintCall;
            this.conversionStep = conversionStep;
            this.alertPopUp = alertPopUp;
            this.offlineModeHandler = offlineModeHandler;
        }

        /// <inheritdoc />
        public async Task ExecuteStep(PrintJob job, CancellationToken cToken)
        {
            // In offline mode the server is never contacted, so neither quotas nor conversion nor
            // the alert popup run in this step.
            if (job.OfflineMode)
            {
                JobContext.Logger.Information("Offline mode is enabled. Quota debit and policies will be ignored");
                return;
            }

            try
            {
                // Quotas are adjusted before the print result is loaded, and conversion runs only
                // after both, so it sees the server's policies.
                HostPrintResult result = await hostPrintCall.PrintCall(job, cToken);

                HostPrintResultLoader.AdjustPrinterQuotas(job, result);
                HostPrintResultLoader.LoadPrintResult(job, result);

                await conversionStep.ExecuteStep(job, cToken);

                if (alertPopUp.ValidateNeed(job))
                {
                    await alertPopUp.Show(job, false, false, false, cToken);
                }
            }
            catch (Exception ex)
            {
                // Any failure, including from conversion or the popup, goes to the offline handler
                // instead of propagating out of the step.
                await offlineModeHandler.Handle(job, ex, false, false, cToken);
            }
        }
    }
}
