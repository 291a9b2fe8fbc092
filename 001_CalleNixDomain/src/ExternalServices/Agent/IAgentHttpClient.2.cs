using FluentResults;
using CalleNix.Domain.Models;
using CalleNix.Domain.Models.VirtualQueues;
using Refit;

namespace CalleNix.Domain.ExternalServices.Agent;

public interface IAgentHttpClient
{
    /// <summary>
    /// Check if the server is a valid printer server
    /// </summary>
    /// <param name="serverAddress"> The server's address/ip  </param>
    /// <returns>Returns a RemoteServer type, which has the RemoteServerState prop. It informs if the server is valid or not</returns>
    Task<RemoteServer?> IsPrintServer(string serverAddress, CancellationToken cToken);

    /// <summary>
    /// The result holds the server's response string on success.
    /// </summary>
    Task<Result<string>> RegisterUserStation(string serverUri, string token, RegisterUserStationInput input, CancellationToken cToken);

    /// <summary>
    /// Token must come from a previous registration.
    /// </summary>
    Task<Result> UnregisterUserStation(string serverUri, string token, CancellationToken cToken);

    /// <summary>
    /// The result holds the driver name the queue expects.
    /// </summary>
    Task<Result<string>> GetVirtualQueueDriver(string serverUri, string token, CancellationToken cToken);

    /// <summary>
    /// Streams the print file to the remote virtual queue.
    /// </summary>
    Task<Result> UploadFile(VirtualQueuesPrintInput input, StreamPart stream, string serverUri, string token, CancellationToken cToken);

    /// <summary>
    /// bypassSslValidation skips certificate checks for this call.
    /// </summary>
    Task<Result> AddMappedQueue(AddMappedQueueInput input, bool bypassSslValidation, string serverUri, string token, CancellationToken cToken);
}
