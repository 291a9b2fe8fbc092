/*
 * On Windows, for printers in a releaser group, optionally shows the job's cost to the user and
 * then adds the job to the releaser's server catalog. ExecuteStep returns true only when the job
 * was sent to the catalog, and false when the platform or printer does not qualify, so the caller
 * can tell whether the releaser took the job. A failure while fetching or showing the cost goes to
 * the offline mode handler and does not stop the catalog submission.
 */
using CalleNix.Domain.Commons;
using CalleNix.Domain.Commons.Contexts;
using CalleNix.Domain.ExternalServices.Host;
using CalleNix.Domain.ExternalServices.Releaser;
using CalleNix.Domain.Features.PopUps;
using CalleNix.Domain.Features.Settings;
using CalleNix.Domain.Models;
using System.Runtime.InteropServices;

namespace CalleNix.Domain.Features.JobProcessing.Steps
{
    /// <summary>
    /// Handles the input phase for secure print jobs, including cost retrieval and releaser catalog submission.
    /// </summary>
    public class SecurePrintInputStep : ISecurePrintInputStep
    {
        private readonly IHostPrintCall hostPrintCall;
        private readonly IReleaserCostPopUp releaserCostPopUp;
        private readonly IOfflineModeHandler offlineModeHandler;
        private readonly IRuntimeHelper runtimeHelper;
        private readonly ITorrelioPrintReleaser torrelioPrintReleaser;

        /// <summary>Initializes the instance with host service, UI, and releaser dependencies.</summary>
        public SecurePrintInputStep(IHostPrintCall hostPrintCall, IReleaserCostPopUp releaserCostPopUp,
            IOfflineModeHandler offlineModeHandler, IRuntimeHelper runtimeHelper, ITorrelioPrintReleaser torrelioPrintReleaser)
        {
            this.hostPrintCall = hostPrintCall;
            this.releaserCostPopUp = releaserCostPopUp;
            this.offlineModeHandler = offlineModeHandler;
            this.runtimeHelper = runtimeHelper;
            this.torrelioPrintReleaser = torrelioPrintReleaser;
        }

        /// <inheritdoc />
        public async Task<bool> ExecuteStep(PrintJob job, CancellationToken cToken)
        {
            // Both conditions must hold; otherwise false is returned without touching the job.
            if (!runtimeHelper.IsOSPlatform(OSPlatform.Windows) || !job.PrinterInfo.IsReleaserGroup)
            {
                return false;
            }

            try
            {
                if (job.Settings.ShowCostReleaserPrint)
                {
                    // A null cost skips the popup without error.
                    HostJobCostInfo? costInfo = await hostPrintCall.GetJobCost(job, cToken);
                    if (costInfo != null)
                    {
                        await releaserCostPopUp.Show(job, costInfo, cToken);
                    }
                }
            }
            catch (Exception ex)
            {
                // Handled rather than rethrown, so execution still reaches the catalog submission
                // below.
                await offlineModeHandler.Handle(job, ex, false, false, cToken);
            }

            JobContext.Logger.Debug("Is releaser entry queue");
            // Runs whether or not the cost step succeeded; errors from this call are not caught
            // here and reach the caller.
            await torrelioPrintReleaser.AddServerJobToCatalog(job, cToken);
            return true;
        }
    }
}
