/*
 * Declares boolean application of a security tag to one job.
 */
using CalleNix.Domain.Models;

namespace CalleNix.Domain.Features.Policies.Conversion;

public interface ISecurityTag
{
    bool ApplySecurityTag(PrintJob job);
}
