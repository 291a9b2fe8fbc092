using CalleNix.Domain.Models;

namespace CalleNix.Domain.Features.Settings;

/// <summary>
/// Writes the job into destFolder, where the Windows spool monitor reads it.
/// </summary>
public interface ISaveSpool
{
    /// <summary>
    /// Save spool where win spool monitor can read it.
    /// </summary>
    void SaveJob(PrintJob job, string destFolder);
}
