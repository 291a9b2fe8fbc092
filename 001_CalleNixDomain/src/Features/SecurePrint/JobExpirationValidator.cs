/*
 * A job that is not retained locally, or has no local secure print info, never expires. Otherwise,
 * with Expire = 24, a job created at 09:00 expires after 09:00 the next day.
 */
using CalleNix.Domain.Models;
using System;

namespace CalleNix.Domain.Features.SecurePrint
{
    public class JobExpirationValidator : IJobExpirationValidator
    {
        public bool IsExpired(PrintJob job)
        {
            if (!job.SecurePrint.IsRetainedLocally || job.SecurePrint.LocalSecurePrintInfo == null)
            {
                return false;
            }

            var expirationTime = job.TimeAtCreation + TimeSpan.FromHours(job.SecurePrint.LocalSecurePrintInfo.Expire);

            // Document has expired
            return DateTime.Now > expirationTime;
        }
    }
}
