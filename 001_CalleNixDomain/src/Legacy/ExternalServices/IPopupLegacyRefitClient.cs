/*
 * Declares a Refit HTTP client for a single POST endpoint that exchanges string payloads.
 */
using System.Threading;
using System.Threading.Tasks;
using Refit;

namespace CalleNix.Domain.Legacy.ExternalServices;

/// <summary>
/// Refit applies this header to every request from the interface, so each call asks for JSON.
/// </summary>
[Headers("Accept: application/json")]
public interface IPopupLegacyRefitClient
{
    /// <summary>
    /// Returning IApiResponse lets callers inspect the status instead of Refit throwing on a
    /// non-success reply.
    /// </summary>
    [Post("/JalvaTec/torrelioPrint/Agent/LiteCommunication")]
    Task<IApiResponse<string>> LiteCommunication([Body] string parameters, CancellationToken cToken = default);
}
