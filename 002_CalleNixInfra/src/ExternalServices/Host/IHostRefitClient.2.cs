/*
 * Refit interface for the host service's cache endpoints; every method is an HTTP POST with an
 * Accept: application/json header, and Refit generates the implementation from these attributes.
 * Most methods send a JSON array of strings as the body, so the meaning of each argument comes
 * from its position in the array, not from a name. Results arrive wrapped in IApiResponse, so
 * callers check the status and error on the response instead of catching exceptions for
 * non-success codes.
 */
using CalleNix.Domain.Models;
using CalleNix.Domain.Models.Settings.Host;
using Refit;

namespace CalleNix.Infra.ExternalServices.Host;

[Headers("Accept: application/json")]
public interface IHostRefitClient
{
    [Post("/JalvaTec/torrelioPrint/Host/Cache/ControlSettings/GetControlSettings52")]
    Task<IApiResponse<ControlSettings>> GetControlSettings([Body] IEnumerable<string> parameters, CancellationToken cToken = default);

    /// <summary>
    /// The print log and status log endpoints return their reply as a string rather than a typed
    /// model.
    /// </summary>
    [Post("/JalvaTec/torrelioPrint/Host/Cache/LogFile/PrintLog")]
    Task<IApiResponse<string>> SendPrintLogFile([Body] IEnumerable<string> parameters, CancellationToken cToken = default);
    
    [Post("/JalvaTec/torrelioPrint/Host/Cache/LogFile/StatusLog")]
    Task<IApiResponse<string>> SendStatusLogFile([Body] IEnumerable<string> parameters, CancellationToken cToken = default);

    /// <summary>
    /// Unlike its siblings, the body here is a list of HostGetPrintersQuery objects serialized as
    /// JSON, while the reply is still a string.
    /// </summary>
    [Post("/JalvaTec/torrelioPrint/Host/Cache/PrinterSettings/GetPrinters")]
    Task<IApiResponse<string>> GetPrinters([Body] IEnumerable<HostGetPrintersQuery> printerInfoQueries, CancellationToken cToken = default);

    /// <summary>
    /// Takes the same string-array body as the others but returns a string the caller must parse
    /// itself.
    /// </summary>
    [Post("/JalvaTec/torrelioPrint/Host/Cache/PrinterSettings/GetPrinterV2")]
    Task<IApiResponse<string>> GetPrinterV2([Body] IEnumerable<string> parameters, CancellationToken cToken = default);
    
    [Post("/JalvaTec/torrelioPrint/Host/Cache/ControlProfile/GetUserProfileLocalPrint")]
    Task<IApiResponse<HostPrintResult>> GetUserProfileLocalPrint([Body] IEnumerable<string> parameters, CancellationToken cToken = default);

    [Post("/JalvaTec/torrelioPrint/Host/Cache/Authorization/CancelJob")]
    Task<IApiResponse<string>> CancelJob([Body] IEnumerable<string> parameters, CancellationToken cToken = default);

    [Post("/JalvaTec/torrelioPrint/Host/Cache/Authentication/AuthenticateUserToSession")]
    Task<IApiResponse<HostAccessAuthenticateResultToSession>> AuthenticateUserToSession([Body] IEnumerable<string> parameters, CancellationToken cToken = default);
    
    [Post("/JalvaTec/torrelioPrint/Host/Cache/ControlProfile/GetSessionInformation")]
    Task<IApiResponse<HostAccessAuthenticateResultToSession>> GetSessionInformation([Body] IEnumerable<string> parameters, CancellationToken cToken = default);
    
    /// <summary>
    /// Has no body parameter, so the POST is sent with no content.
    /// </summary>
    [Post("/JalvaTec/torrelioPrint/Host/Cache/UsersManager/GetDomains")]
    Task<IApiResponse<HostDomainListResult>> GetDomains(CancellationToken cToken = default);
    
    /// <summary>
    /// The result type is written with a partly qualified name, Domain.Models.HostModels, resolved
    /// from the CalleNix namespace.
    /// </summary>
    [Post("/JalvaTec/torrelioPrint/Host/Cache/Accounts/GetAccounts")]
    Task<IApiResponse<Domain.Models.HostModels.HostAccessAccounts>> GetAccounts([Body] IEnumerable<string> parameters, CancellationToken cToken = default);
    
    [Post("/JalvaTec/torrelioPrint/Host/Cache/PrinterSettings/AddPrinter")]
    Task<IApiResponse<HostPrinterDeviceInfo>> AddPrinter([Body] IEnumerable<string> parameters, CancellationToken cToken = default);
    
    [Post("/JalvaTec/torrelioPrint/Host/Cache/ControlProfile/GetJobCost")]
    Task<IApiResponse<HostJobCostResult>> GetJobCost([Body] IEnumerable<string> parameters, CancellationToken cToken = default);
}
