/*
 * Asks the user whether a local SecurePrint job should be printed or retained, and returns their
 * choice. A job with no popup client is retained without asking. When session memory is on, a
 * cached answer is reused without a popup, and a new answer is stored and flagged for update.
 * Because CallPopUp raises on other answers, only Ok or Retain is ever returned or cached.
 */
using CalleNix.Domain.Commons.Contexts;
using CalleNix.Domain.Models;
using static CalleNix.Domain.Commons.Contexts.JobContext;

namespace CalleNix.Domain.Features.PopUps;

public class LocalSecurePrintPopUp : ILocalSecurePrintPopUp
{
    public async Task<UserAction> Show(PrintJob job, CancellationToken cToken)
    {
        if (job.PopupUser is null)
        {
            Logger.Debug("This job will be retained because there is no Popup client for this user.");
            return UserAction.Retain;
        }

        if (job.SessionMemory.EnabledForThisJob)
        {
            // A cached answer skips the popup entirely, so the user is asked at most once per
            // session while the cache holds a value.
            if (job.SessionMemory.Cache.LocalSecurePrintCache.HasValue)
                return job.SessionMemory.Cache.LocalSecurePrintCache.Value;
        }
            
        AlertPopUpInput input = new()
        {
            SecurePrint = new PopUpSecurePrint
            {
                Optional = true
            },
            PopUpExpiration = (int)job.Settings.PopUpExpiration.TotalSeconds,
            AlertIcon = AlertMessageIcon.Notify
        };
        // Cost display is turned off both through LoadJobInfo and again on the input afterwards.
        input.LoadJobInfo(job, blocked: false, showCost: false);
        input.ShowJobCost = false;

        // Holds the default message displayed for the local SecurePrint choice.
        // The message will be parsed for translation only on the agent side.
        input.AlertMessages.Add("@@SecurePrintChoiceMessage");
            
        PopUpResult popUpResult = await job.PopupUser.CallPopUp(input, job.Settings.PopUpExpiration, false, cToken);
        if (job.SessionMemory.EnabledForThisJob)
        {
            // UpdatePending marks the cache as changed so that the new choice gets written back.
            job.SessionMemory.Cache.LocalSecurePrintCache = popUpResult.UserAction;
            job.SessionMemory.Cache.UpdatePending = true;
        }
        return popUpResult.UserAction;
    }
}
