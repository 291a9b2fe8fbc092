using CalleNix.Domain.Models;

namespace CalleNix.Domain.Features.Settings;

/// <summary>
/// Settings loader class.
/// </summary>
public interface ISettingsLoader
{
    /// <summary>
    /// Method to process advanced settings from host.
    /// </summary>
    /// <param name="job">The job to process.</param>
    /// <param name="cToken">The token to cancel a task.</param>
    Task<PrintJob> LoadAdvancedSettings(PrintJob job, CancellationToken cToken);
}
