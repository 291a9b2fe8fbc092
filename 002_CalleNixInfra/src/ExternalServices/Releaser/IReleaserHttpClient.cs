/*
 * Declares async add and delete document calls taking string arrays; results may be null.
 */
using CalleNix.Domain.Models.ReleaserModels;

namespace CalleNix.Infra.ExternalServices.Releaser;

public interface IReleaserHttpClient
{
    public Task<LocalSecurePrintOutput?> AddDocument_v2(string[] parameters, CancellationToken cToken);

    public Task<LocalSecurePrintGenericResult?> DeleteDocument(string[] parameters, CancellationToken cToken);
}
