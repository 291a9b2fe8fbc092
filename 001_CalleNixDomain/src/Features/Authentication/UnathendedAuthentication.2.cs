/*
 * Gets a session from the host without asking the user for a password, either for a print job or
 * for a quota viewer login. Both methods call GetSessionInformation with two strings and turn any
 * non-success result into an AuthenticationException, so a result is returned only when it is a
 * success.
 */
using System.Text.Json;
using CalleNix.Domain.Commons.Exceptions;
using CalleNix.Domain.ExternalServices.Host;
using CalleNix.Domain.Models;

namespace CalleNix.Domain.Features.Authentication;

/// <summary>
/// Provides mechanisms to make an unauthenticated user authentication
/// </summary>
public class UnathendedAuthentication : IUnathendedAuthentication
{
    private readonly IHostHttpClient hostHttpClient;

    /// <summary>
    /// Creates an unauthenticated authentication process
    /// </summary>
    /// <param name="hostHttpClient"></param>
    public UnathendedAuthentication(IHostHttpClient hostHttpClient)
    {
        this.hostHttpClient = hostHttpClient;
    }

    /// <summary>
    /// Makes an unauthenticated authentication
    /// </summary>
    /// <param name="job">PrintJob</param>
    /// <param name="cToken">CancellationToken</param>
    /// <returns></returns>
    /// <exception cref="AuthenticationException">Thrown when no authentication can be performed for the given print job</exception>
    public async Task<HostAccessAuthenticateResultToSession> Authenticate(PrintJob job, CancellationToken cToken)
    {
        // The host's error description is appended to the exception message here; the quota viewer
        // path leaves it out.
        HostAccessAuthenticateResultToSession result = await hostHttpClient.GetSessionInformation(GetParameters(job), cToken);
        if (result.Result != HostRequestResult.Success)
        {
            throw new AuthenticationException("Unsuccesful result for GetSessionInformation. " + result.ErrorDescription);
        }
        return result;
    }

    public async Task<HostAccessAuthenticateResultToSession> AuthenticateQuotaViewer(QuotaViewerCredentials quotaViewerCredentials, CancellationToken cToken)
    {
        // Only the domain and logon are filled. The domain name is sent as given, with any Local:
        // prefix still in place.
        var hostAccessUserCredential = new HostAccessUserCredential
        {
            DomainName = quotaViewerCredentials.DomainName,
            Logon = quotaViewerCredentials.Logon,
        };

        // An empty first slot and the credential JSON in the second.
        HostAccessAuthenticateResultToSession result = await hostHttpClient.GetSessionInformation(["", JsonSerializer.Serialize(hostAccessUserCredential)], cToken);

        if (result.Result != HostRequestResult.Success)
        {
            throw new AuthenticationException("Unsuccesful result for GetSessionInformation");
        }

        return result;
    }

    private string[] GetParameters(PrintJob job)
    {
        HostAccessPrinterInfo accessPrinterInfo = HostAccessPrinterInfo.CreateFromJob(job);
        HostAccessUserCredential accessUserCred = HostAccessUserCredential.CreateFromJob(job);
        // Printer info goes first and the user credential second, both built from the job.
        return new string[]
        {
            JsonSerializer.Serialize(accessPrinterInfo),
            JsonSerializer.Serialize(accessUserCred),
        };
    }
}
