using System.Threading;
using System.Threading.Tasks;
using CalleNix.Domain.Models;
using Refit;

namespace CalleNix.Infra.ExternalServices.Agent
{
    /// <summary>
    /// API REST que esta em execução no server
    /// </summary>
    public interface IAgentRefitClient
    {
        /// <summary>
        /// Failures come back in the IApiResponse status, not as thrown exceptions.
        /// </summary>
        [Get("/is-print-server")]
        Task<IApiResponse<RemoteServer>> IsPrintServer(CancellationToken cToken);
    }
}
