/*
 * Declares a cancellable asynchronous step that receives a list of retained print jobs so that the
 * old ones among them can be expired.
 */
using CalleNix.Domain.Models;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace CalleNix.Domain.Features.SecurePrint.LocalSecurePrint;

public interface IExpiredJobsHelper
{
    public Task ExpireOldRetainedJobsAsync(List<PrintJob> retainedJobs, CancellationToken cToken);

}
