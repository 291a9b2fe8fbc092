/*
 * Declares a log setup for one job that returns a string, paired with a close that takes no
 * parameters.
 */
namespace CalleNix.Domain.Features.Loggers;

public interface ILogHelper
{
    string SetupJobLog(string jobId);
    void CloseJobLog();
}
