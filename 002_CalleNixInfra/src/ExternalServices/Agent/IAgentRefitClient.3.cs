/*
 * Refit client for another agent's HTTP API; each call asks for JSON and returns an IApiResponse,
 * so error status codes come back as data rather than as exceptions.
 */
using CalleNix.Domain.Models;
using CalleNix.Domain.Models.VirtualQueues;
using Refit;

namespace CalleNix.Infra.ExternalServices.Agent;

[Headers("Accept: application/json")]
public interface IAgentRefitClient
{
    [Get("/api/v1/IsPrintServer")]
    Task<IApiResponse<RemoteServer>> IsPrintServer(CancellationToken cToken = default);

    [Post("/api/v1/virtual-queues/register")]
    Task<IApiResponse<string>> RegisterUserStation(RegisterUserStationInput input, CancellationToken cToken = default);

    [Post("/api/v1/virtual-queues/unregister")]
    Task<IApiResponse> UnregisterVirtualQueue(CancellationToken cToken = default);

    [Get("/api/v1/virtual-queues/driver")]
    Task<IApiResponse<string>> GetVirtualQueueDriver(CancellationToken cToken = default);

    /// <summary>
    /// Print sends the input as query parameters and the stream as a multipart part named "file",
    /// using a fixed boundary string.
    /// </summary>
    [Multipart("----MyGreatBoundary")]
    [Post("/api/v1/virtual-queues/print")]
    Task<IApiResponse> Print([Query] VirtualQueuesPrintInput input, [AliasAs("file")] StreamPart streams, CancellationToken cToken = default);

    [Post("/api/v1/admin/mapped-queues")]
    Task<IApiResponse<string>> AddMappedQueue([Body] AddMappedQueueInput input, CancellationToken cToken = default);
}
