/*
 * Declares a generic call that sends a LiteCommunicationRequest to a host address and returns a
 * response of type T, which must derive from LiteCommunicationResponse.
 */
using CalleNix.Domain.Legacy.Models;
using System.Threading;
using System.Threading.Tasks;

namespace CalleNix.Domain.Legacy.ExternalServices;

public interface IPopUpLegacyHttpClient
{
    Task<T> LiteCommunication<T>(string hostAddress, LiteCommunicationRequest request,
        CancellationToken cToken) where T :LiteCommunicationResponse;
}
