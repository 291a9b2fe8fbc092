/*
 * Declares an async send of print logs that takes only a cancellation token.
 */
namespace CalleNix.Domain.Features.NPL;

public interface IPrintLogSender
{
    Task SendPrintLogsToHost(CancellationToken cToken);
}
