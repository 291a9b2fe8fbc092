/*
 * Decides whether session memory applies to a job. When it is enabled, the job title is searched,
 * ignoring case, for any configured expression. Include mode needs a match and Exclude mode needs
 * none.
 */
using CalleNix.Domain.Commons.Contexts;
using CalleNix.Domain.Models;
using System;
using System.Linq;

namespace CalleNix.Domain.Features.SessionMemory
{
    public class SessionMemoryManager : ISessionMemoryManager
    {
        public bool IsEnabledFor(PrintJob job)
        {
            if (job.SessionMemory.Enabled == false)
                return false;

            var found = job.SessionMemory.Expressions.Exists(e => job.JobTitle.Contains(e, StringComparison.InvariantCultureIgnoreCase));
            // For example, with Exclude mode and the expression "excel", the title "Budget.xlsx -
            // Excel" gives false.
            var action = job.SessionMemory.Behavior == MemorySessionTypes.Include ? found : !found;

            if (action)
            {
                JobContext.Logger.Debug("This job fall within the session memory rules configured in the Portal360");
                return action;
            }

            JobContext.Logger.Debug("This job does not fall within the session memory rules configured in the Portal360");
            return action;
        }
    }
}
