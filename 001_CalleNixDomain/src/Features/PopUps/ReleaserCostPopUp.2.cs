/*
 * Shows the job's cost to the user before release by reusing the alert popup. It works on a clone
 * set to NotBlocked and Notify, with the cost message as the only alert message and the given
 * JobCost. UserCanceledException reaches the caller so a refusal is not lost; any other failure is
 * only logged.
 */
using CalleNix.Domain.Commons.Exceptions;
using CalleNix.Domain.Defaults;
using CalleNix.Domain.Models;
using Serilog;

namespace CalleNix.Domain.Features.PopUps;

public class ReleaserCostPopUp : IReleaserCostPopUp
{
    private readonly IAlertPopUp alertPopUp;

    public ReleaserCostPopUp(IAlertPopUp alertPopUp)
    {
        this.alertPopUp = alertPopUp;
    }

    public async Task Show(PrintJob job, HostJobCostInfo costInfo, CancellationToken cToken)
    {
        try
        {
            var printJob = (PrintJob)job.Clone();

            printJob.Policies.BlockReason = BlockType.NotBlocked;
            printJob.Policies.PolicyAllowance = PolicyAllowance.Notify;
            printJob.Policies.AlertMessages.Clear();
            printJob.Policies.AlertMessages.Add(GlobalizationConstants.CostReleaserPrint);
            printJob.Quotas.JobCost = costInfo.JobCost;
            printJob.Policies.ShowCost = true;

            // Because the clone is NotBlocked, AlertPopUp.Show may return a cached alert answer
            // from session memory instead of showing the cost.
            await alertPopUp.Show(printJob, false, false, false, cToken);
        }
        catch (UserCanceledException)
        {
            // Rethrown before the general catch so the user's refusal is not logged and swallowed.
            throw;
        }
        catch (Exception ex)
        {
            Log.Error("Failed to show ReleaserCost PopUp: {0}", ex);
        }
    }
}
