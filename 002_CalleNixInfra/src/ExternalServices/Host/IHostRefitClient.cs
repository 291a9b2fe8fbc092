/*
 * Declares the Refit contract for the host server's web services. Refit generates the
 * implementation and resolves each relative path against the base address of the HttpClient it is
 * built with. Every call returns IApiResponse, so a non-success status comes back as a response
 * carrying the status and error instead of being thrown, and callers must check it before reading
 * Content. Most calls pass their arguments as query-string values, and each accepts a
 * CancellationToken that aborts the HTTP request.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using CalleNix.Domain.Models;
using CalleNix.Domain.Models.Settings.Host;
using Refit;
using CalleNix.Domain.Models.HostModels;

namespace CalleNix.Infra.ExternalServices.Host
{
    /// <summary>
    /// API REST que esta em execução no server
    /// </summary>
    public interface IHostRefitClient
    {
        /// <summary>
        /// With AliasAs, the items in parameters are sent under the query key p rather than under
        /// the C# parameter name.
        /// </summary>
        [Get("/ws/ws/torrelio-print-agent/get-control-settings")]
        Task<IApiResponse<ControlSettings>> GetControlSettings(
            [AliasAs("p")] IEnumerable<string> parameters,
            CancellationToken cToken);

        /// <summary>
        /// Both log uploads return the raw response body as a string, with parameters keyed as
        /// filename.
        /// </summary>
        [Post("/ws/print-agent/upload-logs.php")]
        Task<IApiResponse<string>> SendPrintLogFile([AliasAs("filename")] IEnumerable<string> parameters,
            CancellationToken cToken);

        [Post("/ws/status-agent/upload-logs.php")]
        Task<IApiResponse<string>> SendStatusLogFile([AliasAs("filename")] IEnumerable<string> parameters,
            CancellationToken cToken);

        [Get("/ws/ws/torrelio-print-agent/printers")]
        Task<IApiResponse<string>> GetPrinters([Query(CollectionFormat.Multi)] IEnumerable<HostGetPrintersQuery> printerInfoQueries, 
            CancellationToken cToken);

        [Get("/ws/ws/torrelio-print-agent/get-printer-v2")]
        Task<IApiResponse<string>> GetPrinterV2([AliasAs("printer")] IEnumerable<string> parameters,
            CancellationToken cToken);

        [Get("/ws/ws/print-passive/print.php")]
        Task<IApiResponse<HostPrintResult>> GetUserProfileLocalPrint([AliasAs("operacao")] IEnumerable<string> parameters,
            CancellationToken cToken);

        /// <summary>
        /// Multi format repeats the key once per value, so two items produce
        /// parameters=a&amp;parameters=b rather than one joined value.
        /// </summary>
        [Get("/ws/ws/print-passive/cancel-print.php")]
        Task<IApiResponse<string>> CancelJob([Query(CollectionFormat.Multi)]
            IEnumerable<string> parameters, CancellationToken cToken);

        /// <summary>
        /// Authentication and the later session lookup deserialize into the same result type.
        /// </summary>
        [Get("/ws/ws/session/authenticate.php")]
        Task<IApiResponse<HostAccessAuthenticateResultToSession>> AuthenticateUserToSession(
            [Query(CollectionFormat.Multi)] IEnumerable<string> parameters, CancellationToken cToken);

        [Get("/ws/ws/session/session-information.php")]
        Task<IApiResponse<HostAccessAuthenticateResultToSession>> GetSessionInformation(
            [Query(CollectionFormat.Multi)] IEnumerable<string> parameters, CancellationToken cToken);

        [Get("/ws/ws/ad/get-domain-list.php")]
        Task<IApiResponse<HostDomainListResult>> GetDomains(CancellationToken cToken);
        
        [Get("/ws/ws/control-access/get-search-data.php")]
        Task<IApiResponse<HostAccessAccounts>> GetAccounts([Query(CollectionFormat.Multi)] 
            IEnumerable<string> parameters, CancellationToken cToken);

        [Post("/ws/ws/printer-manager/create-printer.php")]
        Task<IApiResponse<HostPrinterDeviceInfo>> AddPrinter([AliasAs("p")] 
            IEnumerable<string> parameters, CancellationToken cToken);

        [Get("/ws/ws/printer/get.php")]
        Task<IApiResponse<HostJobCostResult>> GetJobCost([Query(CollectionFormat.Multi)]
            IEnumerable<string> parameters, CancellationToken cToken);
    }
}
