namespace CalleNix.Domain.Features.PopUps
{
    using CalleNix.Domain.Commons.Exceptions;
    using CalleNix.Domain.Models;
    using Serilog;

    public class ReleaserCostPopUp(
        IAlertPopUp alertPopUp) : IReleaserCostPopUp
    {
        private readonly IAlertPopUp alertPopUp = alertPopUp;

        /// <summary>
        /// Only user cancellation escapes. Any other failure is logged and ignored, so the personal
        /// card release still finishes.
        /// </summary>
        public async Task Show(PrintJob job, HostJobCostInfo costInfo, CancellationToken cToken)
        {
            try
            {
                PrintJob costJob = (PrintJob)job.Clone();
                // Overrides the policies to give a non-blocking notice that carries only the cost
                // message and the cost.
                costJob.Policies.BlockReason = BlockType.NotBlocked;
                costJob.Policies.PolicyAllowance = PolicyAllowance.Notify;
                costJob.Policies.AlertMessages.Clear();
                // Holds the default message displayed if the costJob is released by the user. Parsed for translation in the agent only.
                costJob.Policies.AlertMessages.Add("@@CostReleaserPrint");
                costJob.Quotas.JobCost = costInfo.JobCost;
                costJob.Policies.ShowCost = true;

                await alertPopUp.Show(costJob, false, false, false, cToken);
            }
            catch (UserCanceledException)
            {
                //User cancellation is propagate to control the cancellation of the personal card release process and the finalization
                throw;
            }
            catch (Exception ex)
            {
                Log.Error("Failed to show ReleaserCost PopUp: {0}", ex);

                // We will not block the finalization of the personal card
                // release process, due to a pop up exception notification 
                return;
            }            
        }
    }
}
