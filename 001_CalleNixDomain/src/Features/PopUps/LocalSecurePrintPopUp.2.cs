/*
 * Asks the user whether to print now or retain the job for secure release, and returns the chosen
 * UserAction. Without a popup client the job is retained without asking. A cached choice in
 * session memory is reused. Otherwise it shows an alert-style popup with an optional secure print
 * choice and the cost hidden, then caches the answer.
 */
using Microsoft.Extensions.DependencyInjection;
using CalleNix.Domain.Commons.Contexts;
using CalleNix.Domain.Defaults;
using CalleNix.Domain.Models;
using System.Text.Json;

namespace CalleNix.Domain.Features.PopUps;

public class LocalSecurePrintPopUp : ILocalSecurePrintPopUp
{
    public async Task<UserAction> Show(PrintJob job, CancellationToken cToken)
    {
        if (job.PopupUser == null)
        {
            JobContext.Logger.Debug("This job will be retained because there is no Popup client for this user.");
            return UserAction.Retain;
        }

        // HasValue separates a stored choice from no choice yet, so any stored action is returned
        // as it stands.
        if (job.SessionMemory.EnabledForThisJob)
            if (job.SessionMemory.Cache.LocalSecurePrintCache.HasValue)
                return job.SessionMemory.Cache.LocalSecurePrintCache.Value;

        var popUpInput = new AlertPopUpInput
        {
            SecurePrint = new() { Optional = true },
            PopUpExpiration = (int)job.Settings.PopUpExpiration.TotalSeconds,
            AlertIcon = AlertMessageIcon.Notify
        };

        popUpInput.LoadJobInfo(job, false, false);
        // Set after LoadJobInfo so that it overrides whatever LoadJobInfo put there.
        popUpInput.ShowJobCost = false;
        popUpInput.AlertMessages.Add(GlobalizationConstants.SecurePrintChoiceMessage);

        var user = await job.PopupUser.CallPopUp(popUpInput, job.Settings.PopUpExpiration, false, cToken);

        if (job.SessionMemory.EnabledForThisJob)
        {
            job.SessionMemory.Cache.LocalSecurePrintCache = user.UserAction;
            job.SessionMemory.Cache.UpdatePending = true;
        }

        return user.UserAction;
    }
}
