/*
 * Declares synchronous retention of a PrintJob, and release of a locally held job driven by a
 * ReleaseJobApiInput.
 */
using CalleNix.Domain.Models;
using CalleNix.Domain.Models.ReleaserModels;

namespace CalleNix.Domain.Features.SecurePrint.LocalSecurePrint;

public interface ILocallyRetainedJobManager
{
    void ReleaseJob(ReleaseJobApiInput input);
    void RetainJob(PrintJob job);
}
