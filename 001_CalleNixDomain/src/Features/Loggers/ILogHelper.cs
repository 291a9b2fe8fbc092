namespace CalleNix.Domain.Features.Loggers;

/// <summary>
/// Manages the job log files.
/// </summary>
public interface ILogHelper
{
    /// <summary>
    /// Set up the job current file logger.
    /// </summary>
    /// <param name="jobId"></param>
    string SetupJobLog(string jobId);

    /// <summary>
    /// Closes the current job log file.
    /// </summary>
    void CloseJobLog();
}
