/*
 * Declares the calls made to the host service. They cover control settings, printer listing,
 * adding and reading printers, printing, job cancellation, session authentication and lookup,
 * domains, accounts, job cost, and two uploads. Ten of the thirteen calls take a string array of
 * parameters, and every call accepts a cancellation token.
 */
using CalleNix.Domain.Models;
using CalleNix.Domain.Models.HostModels;
using CalleNix.Domain.Models.Settings.Host;


namespace CalleNix.Domain.ExternalServices.Host;

public interface IHostHttpClient
{
    Task<ControlSettings> GetControlSettings(string[] parameters, CancellationToken cToken);
    /// <summary>
    /// The only call taking a typed query list instead of a parameter array.
    /// </summary>
    Task<HostGetPrintersResult> GetPrinters(List<HostGetPrintersQuery> query, CancellationToken cToken);
    Task<HostPrinterDeviceInfo> AddPrinter(string[] parameters, CancellationToken cToken);
    Task<HostPrinterDeviceInfo> GetPrinterV2(string[] parameters, CancellationToken cToken);
    Task<HostPrintResult> Print(string[] parameters, CancellationToken cToken);
    /// <summary>
    /// Returns no payload, unlike the other calls.
    /// </summary>
    Task CancelJob(string[] parameters, CancellationToken cToken);
    Task<HostAccessAuthenticateResultToSession> AuthenticateUserToSession(string[] parameters, CancellationToken cToken);
    Task<HostAccessAuthenticateResultToSession> GetSessionInformation(string[] parameters, CancellationToken cToken);
    Task<HostDomainListResult> GetDomains(CancellationToken cToken);
    Task<HostAccessAccounts> GetAccounts(string[] parameters, CancellationToken cToken);
    Task<HostJobCostResult> GetJobCost(string[] parameters, CancellationToken cToken);
    /// <summary>
    /// Both upload calls report their outcome as a bool.
    /// </summary>
    Task<bool> UploadNPL(string[] parameters, CancellationToken cToken);
    Task<bool> UploadNSL(string[] parameters, CancellationToken cToken);
}
