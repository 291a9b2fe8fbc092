/*
 * Declares the asynchronous calls to the host service. Most take a string array of parameters and
 * a cancellation token and return a nullable result, so callers must handle null. GetDomains takes
 * no parameters, CancelJob returns no value, and the two uploads report a boolean.
 */
using Newtonsoft.Json.Linq;
using CalleNix.Domain.Models;
using CalleNix.Domain.Models.HostModels;
using CalleNix.Domain.Models.Settings.Host;

namespace CalleNix.Domain.ExternalServices.Host;

public interface IHostHttpClient
{
    Task<ControlSettings?> GetControlSettings(string[] parameters, CancellationToken cToken);

    /// <summary>
    /// This is the only call that takes a typed query list instead of a string array.
    /// </summary>
    Task<HostGetPrintersResult?> GetPrinters(List<HostGetPrintersQuery> query, CancellationToken cToken);

    Task<HostPrinterDeviceInfo?> AddPrinter(string[] parameters, CancellationToken cToken);

    Task<HostPrinterDeviceInfo?> GetPrinterV2(string[] parameters, CancellationToken cToken);

    Task<HostPrintResult?> Print(string[] parameters, CancellationToken cToken);

    Task CancelJob(string[] parameters, CancellationToken cToken);

    Task<HostAccessAuthenticateResultToSession?> AuthenticateUserToSession(string[] parameters, CancellationToken cToken);

    Task<HostAccessAuthenticateResultToSession?> GetSessionInformation(string[] parameters, CancellationToken cToken);

    Task<HostDomainListResult?> GetDomains(CancellationToken cToken);

    Task<HostAccessAccounts?> GetAccounts(string[] parameters, CancellationToken cToken);

    Task<HostJobCostResult?> GetJobCost(string[] parameters, CancellationToken cToken);

    Task<bool> UploadNPL(string[] parameters, CancellationToken cToken);

    Task<bool> UploadNSL(string[] parameters, CancellationToken cToken);
}
