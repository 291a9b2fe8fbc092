/*
 * Refit interface posting JSON string arrays to the releaser's AddDocument_v2 and DeleteDocument
 * endpoints. It is declared partial, so other declarations can add members, and its method is
 * named AddDocuments_v2 while the route ends in AddDocument_v2.
 */
using CalleNix.Domain.Models.ReleaserModels;
using Refit;

namespace CalleNix.Infra.ExternalServices.Releaser;

[Headers("Accept: application/json")]
public partial interface IReleaserRefitClient
{
    [Post("/JalvaTec/torrelioPrint/Releaser/LocalStationReleaser/AddDocument_v2")]
    Task<IApiResponse<LocalSecurePrintOutput>> AddDocuments_v2([Body] IEnumerable<string> parameters, CancellationToken cToken = default);

    [Post("/JalvaTec/torrelioPrint/Releaser/LocalStationReleaser/DeleteDocument")]
    Task<IApiResponse<LocalSecurePrintGenericResult>> DeleteDocument([Body] IEnumerable<string> parameters, CancellationToken cToken = default);
}
