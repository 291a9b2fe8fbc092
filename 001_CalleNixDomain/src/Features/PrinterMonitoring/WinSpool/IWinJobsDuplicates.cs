namespace CalleNix.Domain.Features.PrinterMonitoring.WinSpool;

/// <summary>
/// Windows job processing duplicate manager.
/// </summary>
public interface IWinJobsDuplicates
{
    /// <summary>
    /// Checks if a job has already been processed or not.
    /// </summary>
    bool IsDuplicated(uint jobId);

    /// <summary>
    /// Registers a job as being processed.
    /// </summary>
    void RegisterJob(uint jobId);
}
