using CalleNix.Domain.Models;
using CalleNix.Domain.Models.ReleaserModels;

namespace CalleNix.Domain.Features.SecurePrint;
/// <summary>
/// Rebuilds the held PrintJob from the data of a release request.
/// </summary>
public interface ILocallyRetainedJobInfoLoader
{
    /// <summary>
    /// Retrieve back local retained job info.
    /// </summary>
    PrintJob LoadRetainedJobInfo(ReleaseJobApiInput input);
}
