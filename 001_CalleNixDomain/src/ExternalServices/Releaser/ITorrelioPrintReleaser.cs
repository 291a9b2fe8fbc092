/*
 * Adds a local job to the releaser catalog and removes it again. Each call returns a typed result
 * from the releaser models, asynchronously.
 */
using CalleNix.Domain.Models;
using CalleNix.Domain.Models.ReleaserModels;

namespace CalleNix.Domain.ExternalServices.Releaser
{
    public interface ITorrelioPrintReleaser
    {
        Task<LocalSecurePrintOutput> AddLocalJobToCatalog(PrintJob job, CancellationToken cToken);
        Task<LocalSecurePrintGenericResult> RemoveLocalJobFromCatalog(PrintJob job, CancellationToken cToken);
    }
}
