/*
 * Saves release input to a cache and returns that cache as printer contingency info keyed by
 * string.
 */
using CalleNix.Domain.Models;
using CalleNix.Domain.Models.ReleaserModels;

namespace CalleNix.Domain.Features.Contingency
{
    public interface IReleaserContingencyCache
    {
        void SaveToCache(ReleaseJobApiInput releaseInfo);
        Dictionary<string, PrinterContingencyInfo> GetCache();
    }
}
