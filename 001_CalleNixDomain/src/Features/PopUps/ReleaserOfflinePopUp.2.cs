/*
 * Shows a pop-up telling the job's user that secure printing is offline and reports whether they
 * confirmed with Ok. A job with no pop-up client returns false, as does any other user action or
 * any error except UserCanceledException.
 */
using CalleNix.Domain.Commons.Contexts;
using CalleNix.Domain.Commons.Exceptions;
using CalleNix.Domain.Defaults;
using CalleNix.Domain.Models;
using Serilog;

namespace CalleNix.Domain.Features.PopUps;

public class ReleaserOfflinePopUp : IReleaserOfflinePopUp
{
    public async Task<bool> Show(PrintJob job, CancellationToken cToken)
    {
        if (job.PopupUser == null)
        {
            JobContext.Logger.Debug("This job will be canceled because there is no Popup client for this user.");

            return false;
        }

        try
        {
            var inputs = new AlertPopUpInput();
            // Job details are loaded first, then block type, messages, quota and icon are
            // overwritten so that only the offline message appears.
            inputs.LoadJobInfo(job, false, false);
            inputs.BlockType = BlockType.NotBlocked;
            inputs.AlertMessages.Clear();
            inputs.AlertMessages.Add(GlobalizationConstants.SecurePrintOffline);
            inputs.QuotaType = QuotaValueType.None;
            inputs.AlertIcon = AlertMessageIcon.Block;

            var result = await job.PopupUser.CallPopUp(inputs,
                job.Settings.PopUpExpiration, false, cToken);

            return result.UserAction == UserAction.Ok;
        }
        catch (UserCanceledException)
        {
            // Rethrown so that a user cancellation reaches the caller instead of becoming false.
            throw;
        }
        catch (Exception e)
        {
            Log.Error("Error in the ReleaseOfflinePopup: {0}", e);
            return false;
        }
    }
}
