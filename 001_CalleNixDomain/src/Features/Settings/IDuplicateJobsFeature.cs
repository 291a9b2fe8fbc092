using CalleNix.Domain.Models;

namespace CalleNix.Domain.Features.Settings;

/// <summary>
/// Mange duplicated jobs to print.
/// </summary>
public interface IDuplicateJobsFeature
{
    /// <summary>
    /// Verifies if there's a duplicated job and takes action if it is required.
    /// </summary>
    void ExecuteFeature(PrintJob job);
}
