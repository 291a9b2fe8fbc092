/*
 * Handles jobs sent to a releaser group printer on Windows. It can show the job's cost, then
 * passes the job to the NCI writer and marks it as retained by the releaser. It returns false for
 * any other printer or platform, and true otherwise.
 */
using CalleNix.Domain.Commons;
using CalleNix.Domain.Commons.Contexts;
using CalleNix.Domain.ExternalServices.Host;
using CalleNix.Domain.Features.PopUps;
using CalleNix.Domain.Features.SecurePrint;
using CalleNix.Domain.Features.Settings;
using CalleNix.Domain.Models;
using System.Runtime.InteropServices;

namespace CalleNix.Domain.Features.JobProcessing.Steps;

public class SecurePrintInputStep(IHostPrintCall hostPrintCall, IReleaserCostPopUp releaserCostPopUp,
                                  IOfflineModeHandler offlineModeHandler, IRuntimeHelper runtimeHelper, INciWriter nciWriter) : ISecurePrintInputStep
{
    public async Task<bool> ExecuteStep(PrintJob job, CancellationToken cToken)
    {
        if (!runtimeHelper.IsOSPlatform(OSPlatform.Windows) || !job.PrinterInfo.IsReleaserGroup)
        {
            return false;
        }
        try
        {
            // The cost is shown only when this setting is on and the host returns cost
            // information; a null result skips the popup.
            if (job.Settings.ShowCostReleaserPrint)
            {
                HostJobCostInfo hostJobCostInfo = await hostPrintCall.GetJobCost(job, cToken);
                if (hostJobCostInfo != null)
                {
                    await releaserCostPopUp.Show(job, hostJobCostInfo, cToken);
                }
            }
        }
        catch(Exception e)
        {
            // A failure while getting or showing the cost is handled here. It does not stop the
            // job from being written and marked as retained.
            await offlineModeHandler.Handle(job, e, exceptionOnAgent: false, localSecurePrint: false, cToken: cToken);
        }
        JobContext.Logger.Debug("Is releaser entry queue");
        nciWriter.WriteNci(job, cToken);
        job.SecurePrint.IsRetainedByReleaser = true;
        return true;
    }
}
