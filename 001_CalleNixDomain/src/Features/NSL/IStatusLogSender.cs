namespace CalleNix.Domain.Features.NSL;

/// <summary>
/// On scanning the listed status logs, try to send them, removes the sent.
/// </summary>
public interface IStatusLogSender
{
    /// <summary>
    /// Send all spooled NSLs.
    /// </summary>
    Task SendStatusLogsToHost(CancellationToken cToken);
}
