using CalleNix.Domain.Models;

namespace CalleNix.Domain.Features.Settings;

/// <summary>
/// Both limits are inclusive: a job of exactly MaxAllowedPrintPages pages is cancelled, not only a
/// larger one.
/// </summary>
public interface IMaxJobWarningFeature
{
    /// <summary>
    /// Get job pages and does the following tasks based On ControlSettings
    /// Cancel the job if the parameter UnlimitedJobSize is false and the job pages
    /// meet or exced the parameter MaxAllowedPrintPages.
    /// Inserts a warning message on the log file if job pages meet or exceed De parameter
    /// JobSizeWarningLimit.
    /// </summary>
    void ExecuteFeature(PrintJob job);
}
