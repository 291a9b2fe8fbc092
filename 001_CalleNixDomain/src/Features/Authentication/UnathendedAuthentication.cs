/*
 * Gets session information from the host without prompting the user. One method builds the request
 * from the job's printer and user details; the other builds it from quota viewer credentials. Any
 * non-success result throws AuthenticationException. A successful result is returned unchanged.
 */
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using CalleNix.Domain.Commons.Exceptions;
using CalleNix.Domain.ExternalServices.Host;
using CalleNix.Domain.Models;

namespace CalleNix.Domain.Features.Authentication
{
    public class UnathendedAuthentication : IUnathendedAuthentication
    {
        private readonly IHostHttpClient hostHttpClient;

        public UnathendedAuthentication(IHostHttpClient hostHttpClient)
        {
            this.hostHttpClient = hostHttpClient;
        }

        public async Task<HostAccessAuthenticateResultToSession> Authenticate(PrintJob job, CancellationToken cToken)
        {
            // The request carries two JSON elements: the printer info built from the job, then the
            // user credential built from the job.
            HostAccessAuthenticateResultToSession result = await this.hostHttpClient.GetSessionInformation(this.GetParameters(job), cToken);

            if (result.Result != HostRequestResult.Success)
            {
                // The host's error description is appended to the exception message.
                throw new AuthenticationException("Unsuccesful result for GetSessionInformation. " + result.ErrorDescription);
            }

            return result;
        }

        public async Task<HostAccessAuthenticateResultToSession> AuthenticateQuotaViewer(QuotaViewerCredentials quotaViewerCredentials, CancellationToken cToken)
        {
            HostAccessUserCredential userInfo = new()
            {
                DomainName = quotaViewerCredentials.DomainName,
                Logon = quotaViewerCredentials.Logon
            };
            // Uses the same two-element shape as interactive authentication: an empty first
            // element, then the serialized domain and logon. No password is included.
            HostAccessAuthenticateResultToSession result = await this.hostHttpClient.GetSessionInformation(new[] { string.Empty, JsonSerializer.Serialize(userInfo) }, cToken);
            if (result.Result != HostRequestResult.Success)
            {
                // Unlike Authenticate, this message does not include the host's error description.
                throw new AuthenticationException("Unsuccesful result for GetSessionInformation");
            }

            return result;
        }
        private string[] GetParameters(PrintJob job)
        {
            return new[]
            {
                JsonSerializer.Serialize(HostAccessPrinterInfo.CreateFromJob(job)), 
                JsonSerializer.Serialize(HostAccessUserCredential.CreateFromJob(job)),
            };
        }
    }
}
