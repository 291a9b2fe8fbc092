namespace CalleNix.Domain.Features.PopUps
{
    using CalleNix.Domain.Commons.Contexts;
    using CalleNix.Domain.Commons.Exceptions;
    using CalleNix.Domain.Models;
    using Serilog;

    public class ReleaserOfflinePopUp : IReleaserOfflinePopUp
    {
        /// <summary>
        /// Shows a popup that notices the owner of the offline SecurePrint and gets their permission
        /// for sending a personal accounting request to the host.
        /// </summary>
        /// <param name="job">The personal card releaser (SecurePrint) print job.</param>
        /// <param name="cToken">A cancellation token controlling the execution. Please note
        /// that the popup itself controls its display timeout.</param>
        /// <returns>A Boolean representing the user's agreement.</returns>
        public async Task<bool> Show(
            PrintJob job, 
            CancellationToken cToken)
        {
            // No popup client counts as a denial, not an error.
            if (job.PopupUser == null)
            {
                JobContext.Logger.Debug("This job will be canceled because there is no Popup client for this user.");
                return false;
            }

            try
            {
                AlertPopUpInput input = new();

                input.LoadJobInfo(job, blocked:false, showCost:false);

                // These assignments come after LoadJobInfo, so they replace whatever it set for
                // block type, messages, quota type and icon.
                input.BlockType = BlockType.NotBlocked;
                input.AlertMessages.Clear();
                // Holds the default message displayed when notifying user of offline support for the destined SecurePrint. Parsed for translation in the agent only.
                input.AlertMessages.Add("@@SecurePrintOffline");
                input.QuotaType = QuotaValueType.None;
                input.AlertIcon = AlertMessageIcon.Block;

                PopUpResult popUpResult = await job.PopupUser.CallPopUp(input, job.Settings.PopUpExpiration, false, cToken);

                // Only Ok means agreement. Retain also passes CallPopUp, but it yields false here.
                return popUpResult.UserAction == UserAction.Ok;
            }
            catch (UserCanceledException)
            {
                // The user cancellation must be propagate
                throw;
            }
            catch (Exception ex)
            {
                // Only UserCanceledException propagates. Every other exception ends as a denial.
                Log.Error("Error in the ReleaseOfflinePopup: {0}", ex);

                // Any other exception must be handled as denied by the user!
                return false;
            }
        }
    }
}
