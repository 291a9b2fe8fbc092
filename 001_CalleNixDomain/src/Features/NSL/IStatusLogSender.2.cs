/*
 * Declares an async send of status logs that takes only a cancellation token.
 */
namespace CalleNix.Domain.Features.NSL;

public interface IStatusLogSender
{
    Task SendStatusLogsToHost(CancellationToken cToken);
}
