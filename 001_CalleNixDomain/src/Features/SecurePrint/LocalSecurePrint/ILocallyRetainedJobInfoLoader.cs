/*
 * Declares a synchronous loader that builds a PrintJob from a ReleaseJobApiInput.
 */
using CalleNix.Domain.Models;
using CalleNix.Domain.Models.ReleaserModels;

namespace CalleNix.Domain.Features.SecurePrint.LocalSecurePrint;

public interface ILocallyRetainedJobInfoLoader
{
    PrintJob LoadRetainedJobInfo(ReleaseJobApiInput input);
}
