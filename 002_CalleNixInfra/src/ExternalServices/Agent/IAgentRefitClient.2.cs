/*
 * Refit interface sending a JSON GET to /api/v1/IsPrintServer, returning a RemoteServer wrapped in
 * IApiResponse.
 */
using CalleNix.Domain.Models;
using Refit;

namespace CalleNix.Infra.ExternalServices.Agent;

[Headers("Accept: application/json")]
public interface IAgentRefitClient
{
    [Get("/api/v1/IsPrintServer")]
    Task<IApiResponse<RemoteServer>> IsPrintServer(CancellationToken cToken = default);
}
