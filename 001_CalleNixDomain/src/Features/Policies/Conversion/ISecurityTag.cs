using CalleNix.Domain.Models;

namespace CalleNix.Domain.Features.Policies.Conversion;

/// <summary>
/// Checks security tag rules and adds them to the printing job.
/// </summary>
public interface ISecurityTag
{
    /// <summary>
    /// Applies the security tag.
    /// </summary>
    /// <param name="job">Job to set the security tag to.</param>        
    bool ApplySecurityTag(PrintJob job);
}
