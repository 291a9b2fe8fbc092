namespace CalleNix.Domain.Features.NPL;

/// <summary>
/// On scanning the listed print logs, try to send all of them,
/// removes the sent.
/// </summary>
public interface IPrintLogSender
{
    /// <summary>
    /// Send all spooled NPLs.
    /// </summary>
    Task SendPrintLogsToHost(CancellationToken cToken);
}
