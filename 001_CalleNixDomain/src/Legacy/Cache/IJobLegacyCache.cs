/*
 * Declares a cache of JobAccountingInfo entries that are added as objects and popped try-style by
 * numeric job id, plus cleanup.
 */
using CalleNix.Domain.Legacy.Models;

namespace CalleNix.Domain.Legacy.Cache;

public interface IJobLegacyCache
{
    void AddJobAccountingInfo(JobAccountingInfo jobAccountingInfo);

    bool TryPopJobAccountingInfo(uint jobId, out JobAccountingInfo info);
    void DoCleanup();
}
