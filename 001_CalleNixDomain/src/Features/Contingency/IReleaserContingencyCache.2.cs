/*
 * Declares a cache filled from release inputs and read back as a dictionary with string keys.
 */
using CalleNix.Domain.Models;
using CalleNix.Domain.Models.ReleaserModels;

namespace CalleNix.Domain.Features.Contingency;

public interface IReleaserContingencyCache
{
    void SaveToCache(ReleaseJobApiInput releaseInfo);
    Dictionary<string, PrinterContingencyInfo> GetCache();
}
