/*
 * Runs releaser contingency handling for a print job asynchronously.
 */
using CalleNix.Domain.Models;

namespace CalleNix.Domain.Features.Contingency
{
    public interface IReleaserContingency
    {
        Task Execute(PrintJob job, CancellationToken cToken);
    }
}
