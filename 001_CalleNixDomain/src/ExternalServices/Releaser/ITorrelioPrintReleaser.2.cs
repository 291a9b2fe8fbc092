/*
 * Declares async catalog operations on a print job. The local add and remove return nullable
 * results; the server add returns no value.
 */
using CalleNix.Domain.Models;
using CalleNix.Domain.Models.ReleaserModels;

namespace CalleNix.Domain.ExternalServices.Releaser;

public interface ITorrelioPrintReleaser
{
    Task<LocalSecurePrintOutput?> AddLocalJobToCatalog(PrintJob job, CancellationToken cToken);

    Task<LocalSecurePrintGenericResult?> RemoveLocalJobFromCatalog(PrintJob job, CancellationToken cToken);

    Task AddServerJobToCatalog(PrintJob job, CancellationToken cToken);
}
