/*
 * Declares a Refit HTTP contract for the releaser's local-station and server-retention endpoints,
 * plus a simpler client interface whose methods mirror those three calls with plain result types.
 */
using Refit;
using CalleNix.Domain.Models.ReleaserModels;

namespace CalleNix.Infra.ExternalServices.Releaser;

/// <summary>
/// Applies to every method below, so each request asks for a JSON response.
/// </summary>
[Headers("Accept: application/json")]
public interface IReleaserRefitClient
{
    [Post("/JalvaTec/torrelioPrint/Releaser/LocalStationReleaser/AddDocument_v2")]
    Task<IApiResponse<LocalSecurePrintOutput>> AddDocuments_v2([Body] IEnumerable<string> parameters, CancellationToken cToken = default);

    [Post("/JalvaTec/torrelioPrint/Releaser/LocalStationReleaser/DeleteDocument")]
    Task<IApiResponse<LocalSecurePrintGenericResult>> DeleteDocument([Body] IEnumerable<string> parameters, CancellationToken cToken = default);

    /// <summary>
    /// Returns a bare IApiResponse, so callers get only the status and no typed body.
    /// </summary>
    [Post("/JalvaTec/torrelioPrint/Releaser/ServerRetention/AddDocument")]
    Task<IApiResponse> AddServerDocument([Body] ServerSecurePrintInput input, CancellationToken cToken = default);
    
}

public interface IReleaserHttpClient
{
    Task<LocalSecurePrintOutput> AddDocument_v2(string[] parameters, CancellationToken cToken);
    Task<LocalSecurePrintGenericResult> DeleteDocument(string[] parameters, CancellationToken cToken);
    Task<bool> AddServerDocument(ServerSecurePrintInput input, CancellationToken cToken = default);
}
