/*
 * Authenticates a print job's user by asking for credentials in a pop-up and sending them to the
 * host, for up to five rounds. Authenticate first makes a probe call with empty credentials:
 * timeouts and network failures from it escape and end the attempt, while any other exception is
 * only logged. In each round, GetParameters shows the pop-up with the previous round's error text,
 * and HandleError turns a failed answer into the text for the next round. After five failed rounds
 * an AuthenticationException is thrown.
 */
using System.Text.Json;
using CalleNix.Domain.Commons.Contexts;
using CalleNix.Domain.Commons.Exceptions;
using CalleNix.Domain.Defaults;
using CalleNix.Domain.ExternalServices.Host;
using CalleNix.Domain.Features.PopUps;
using CalleNix.Domain.Models;

namespace CalleNix.Domain.Features.Authentication;

/// <summary>
/// Provides mechanisms to make an user authentication
/// </summary>
public class InteractiveAuthentication : IInteractiveAuthentication
{
    private readonly IHostHttpClient hostHttpClient;
    private readonly IAuthenticationPopUp authenticationPopUp;
    /// <summary>
    /// Host error ids that get a localized message instead of the host's own description.
    /// </summary>
    private const int InvalidLogin = 1001001;
    private const int CommunicationError = 1101001;

    /// <summary>
    /// Creates an interactive authentication process
    /// </summary>
    /// <param name="hostHttpClient"></param>
    public InteractiveAuthentication(IHostHttpClient hostHttpClient, IAuthenticationPopUp authenticationPopUp)
    {
        this.hostHttpClient = hostHttpClient;
        this.authenticationPopUp = authenticationPopUp;
    }

    /// <summary>
    /// Makes an interactive authentication
    /// </summary>
    /// <param name="job">PrintJob</param>
    /// <param name="cToken">CancellationToken</param>
    /// <returns></returns>
    /// <exception cref="AuthenticationException">Thrown when no authentication can be performed for the given print job</exception>
    public async Task<HostAccessAuthenticateResultToSession> Authenticate(PrintJob job, CancellationToken cToken)
    {
        // Empty on the first round, so the first pop-up shows no error.
        string error = string.Empty;
        await VerifyServerConnectivity(cToken); // Skip authentication if host is not reachable
        for (int numTry = 0; numTry < 5; numTry++)
        {
            string[] parameters = await GetParameters(job, error, cToken);
            HostAccessAuthenticateResultToSession hostResponse = await hostHttpClient.AuthenticateUserToSession(parameters, cToken);
            if (hostResponse.Result == HostRequestResult.Success)
            {
                JobContext.Logger.Information("User is authenticated");
                return hostResponse;
            }
            HandleError(hostResponse, out error);
        }

        throw new AuthenticationException("User unauthorized");
    }

    private async Task<string[]> GetParameters(PrintJob job, string error, CancellationToken cToken)
    {
        HostUserAuthentication data = await authenticationPopUp.Show(job, error, cToken);
        // The credentials go as JSON in the second slot; the first slot is sent empty.
        return new string[] { "", JsonSerializer.Serialize(data) };
    }

    private async Task VerifyServerConnectivity(CancellationToken cToken)
    {
        try
        {
            // The filter lets TimeoutException, HttpRequestException and SocketException
            // propagate, so Authenticate stops before any pop-up is shown. Other exceptions mean
            // the host did answer, and they are swallowed.
            await hostHttpClient.AuthenticateUserToSession(new string[] { "", "{}" }, cToken); // Skip authentication if host is not reachable
        }
        catch (Exception ex) when ((ex is not TimeoutException) && (ex is not HttpRequestException) && (ex is not System.Net.Sockets.SocketException))
        {
            JobContext.Logger.Debug("Server is reachable but returned an auth/HTTP error on connectivity check: {0}", ex.Message);
        }
    }

    private static void HandleError(HostAccessAuthenticateResultToSession result, out string error)
    {
        JobContext.Logger.Error("Authentication failed: {0}", result.ErrorDescription);
        // Known ids map to localized text; any other id passes the host's description straight on
        // to the next pop-up.
        switch (result.ErrorId)
        {
            case InvalidLogin:
                error = GlobalizationConstants.InvalidLogin;
                break;

            case CommunicationError:
                error = GlobalizationConstants.GPVCommunicationError;
                break;

            default:
                error = result.ErrorDescription;
                break;
        }
    }
}
