/*
 * Declares a synchronous yes-or-no expiry check for a single print job.
 */
using CalleNix.Domain.Models;

namespace CalleNix.Domain.Features.SecurePrint.LocalSecurePrint;

public interface IJobExpirationValidator
{
    bool IsExpired(PrintJob job);
}
