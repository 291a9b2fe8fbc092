/*
 * Decides whether session memory applies to a job: never for a disabled feature or a virtual queue
 * job; otherwise a wildcard match of the title against any configured expression puts the job in
 * scope under Include, while under any other behavior only a job with no match is in scope.
 */
using CalleNix.Domain.Commons;
using CalleNix.Domain.Commons.Contexts;
using CalleNix.Domain.Models;

namespace CalleNix.Domain.Features.SessionMemory;

public class SessionMemoryManager : ISessionMemoryManager
{
    public bool IsEnabledFor(PrintJob job)
    {
        if (!job.SessionMemory.Enabled || job.IsVirtualQueueJob)
        {
            return false;
        }

        bool jobTitleMatch =
            job.SessionMemory.Expressions.Exists(e => WildcardMatcher.IsMatch(job.JobTitle, e));

        bool behaviorMatch = job.SessionMemory.Behavior == MemorySessionTypes.Include
            ? jobTitleMatch
            : !jobTitleMatch;

        if (behaviorMatch)
        {
            JobContext.Logger.Debug("This job fall within the session memory rules configured in the Portal360");
            return behaviorMatch;
        }
        else
        {
            JobContext.Logger.Debug("This job does not fall within the session memory rules configured in the Portal360");
            return behaviorMatch;
        }
    }
}
