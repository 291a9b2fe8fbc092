/*
 * Declares one async feature run that takes only a cancellation token.
 */
namespace CalleNix.Domain.Features.NPL;

public interface IPrintLogFeature
{
    Task ExecuteFeature(CancellationToken cToken);
}
