namespace CalleNix.Domain.Features.Loggers;

/// <summary>
/// Manages the memory sink to hold log errors.
/// </summary>
public interface IErrorLogsSink
{
    /// <summary>
    /// Get last logged error list.
    /// </summary>
    /// <returns></returns>
    List<string> GetErrors();
}
