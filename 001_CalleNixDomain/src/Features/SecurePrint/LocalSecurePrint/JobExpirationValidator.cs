/*
 * A locally retained job with local info expires once local time passes its creation time plus
 * Expire hours; any other job never expires.
 */
using CalleNix.Domain.Models;

namespace CalleNix.Domain.Features.SecurePrint.LocalSecurePrint;

public class JobExpirationValidator : IJobExpirationValidator
{
    public bool IsExpired(PrintJob job)
    {
        if (!job.SecurePrint.IsRetainedLocally || job.SecurePrint.LocalSecurePrintInfo == null)
        {
            return false;
        }

        DateTime expirationTime =
            job.TimeAtCreation + TimeSpan.FromHours(job.SecurePrint.LocalSecurePrintInfo.Expire);
        return DateTime.Now > expirationTime;
    }
}
