/*
 * Sends LiteCommunication requests to a legacy endpoint on a given host and returns the decoded
 * reply. The request is serialized to JSON, wrapped in a one-element JSON array, encrypted with
 * IKeyringLegacy and base64-encoded. The reply is base64-decoded, decrypted and deserialized into
 * T. HTTPS is tried first, and only a connection-related failure leads to one retry over HTTP. A
 * blank successful reply is treated as a user cancel, and every other failure is thrown without
 * falling back.
 */
using System;
using System.Net.Http;
using System.Net.Sockets;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Options;
using CalleNix.Domain.Commons.Contexts;
using CalleNix.Domain.Commons.Exceptions;
using CalleNix.Domain.Defaults;
using CalleNix.Domain.Legacy.Crypto;
using CalleNix.Domain.Legacy.Models;
using CalleNix.Domain.Models.Settings;
using CalleNix.Domain.Web;
using IHttpClientFactory = CalleNix.Domain.Web.IHttpClientFactory;

namespace CalleNix.Domain.Legacy.ExternalServices
{
    public class PopUpLegacyHttpClient : IPopUpLegacyHttpClient
    {
        private readonly IKeyringLegacy keyringLegacy;
        private readonly IHttpClientFactory httpClientFactory;
        private readonly IOptionsMonitor<AgentSettings> agentSettings;

        /// <summary>
        /// UnsafeRelaxedJsonEscaping leaves characters such as &lt;, &gt;, &amp; and non-ASCII text
        /// unescaped in the JSON.
        /// </summary>
        readonly JsonSerializerOptions legacySerializer = new() { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };

        public PopUpLegacyHttpClient(
            IKeyringLegacy keyringLegacy,
            IHttpClientFactory httpClientFactory,
            IOptionsMonitor<AgentSettings> agentSettings)
        {
            this.keyringLegacy = keyringLegacy;
            this.httpClientFactory = httpClientFactory;
            this.agentSettings = agentSettings;
        }

        /// <summary>
        /// Performs a plain http LiteCommunication with https and fallback to http
        /// </summary>
        public async Task<T> LiteCommunication<T>(string hostAddress, LiteCommunicationRequest request, CancellationToken cToken) where T : LiteCommunicationResponse
        {
            // The IsEnabled check skips the extra serialization when debug logging is off.
            if (JobContext.Logger.IsEnabled(Serilog.Events.LogEventLevel.Debug))
            {
                JobContext.Logger.Debug("Request POST /JalvaTec/torrelioPrint/Agent/LiteCommunication. LiteCommunicationRequest: {0}", JsonSerializer.Serialize(request, legacySerializer));
            }

            // The encrypted payload is built once and reused by both attempts.
            string parameters = PrepareLiteCommunicationRequest(request);

            // First attempt with HTTPS
            try
            {
                var settingsHttps = GetHttpClientSettings(hostAddress, useHttps: true);
                var refitHttps = httpClientFactory.GetInstance<IPopupLegacyRefitClient>(settingsHttps);
                var responseHttps = await refitHttps.LiteCommunication(parameters, cToken);
                
                // A success status with an empty or whitespace body means the job was canceled by
                // the user. UserCanceledException is not connection-related, so it leaves the
                // method without an HTTP attempt.
                if (responseHttps.IsSuccessStatusCode && string.IsNullOrWhiteSpace(responseHttps.Content))
                {
                    throw new UserCanceledException("Legacy job canceled by user");
                }
                
                if (responseHttps.IsSuccessStatusCode && !string.IsNullOrWhiteSpace(responseHttps.Content))
                {
                    // HTTPS succeeded - process response and return
                    return ProcessSuccessfulResponse<T>(responseHttps);
                }
                else
                {
                    JobContext.Logger.Error("Failed to communicate with LiteCommunication on HTTP fallback. Status Code: {0}, Content: {1}", responseHttps.StatusCode, responseHttps.Content);
                    // This exception has no inner exception, so the filter below does not catch
                    // it, and an error status code never leads to the HTTP fallback.
                    throw new Exception($"LiteCommunication failed with status code: {responseHttps.StatusCode}");
                }
            }
            catch (Exception httpsEx) when (IsConnectionRelatedError(httpsEx))
            {
                // Log HTTPS connection failure and attempt HTTP fallback
                JobContext.Logger.Error("HTTPS connection failed: {0}, attempting HTTP fallback", httpsEx.Message);
            }

            // Fallback attempt with HTTP
            try
            {
                var settingsHttp = GetHttpClientSettings(hostAddress, useHttps: false);
                var refitHttp = httpClientFactory.GetInstance<IPopupLegacyRefitClient>(settingsHttp);
                var responseHttp = await refitHttp.LiteCommunication(parameters, cToken);
                
                if (responseHttp.IsSuccessStatusCode && string.IsNullOrWhiteSpace(responseHttp.Content))
                {
                    throw new UserCanceledException("Legacy job canceled by user");
                }
                
                if (responseHttp.IsSuccessStatusCode && !string.IsNullOrWhiteSpace(responseHttp.Content))
                {
                    // HTTP fallback succeeded - process response and return
                    return ProcessSuccessfulResponse<T>(responseHttp);
                }
                else
                {
                    JobContext.Logger.Error("Failed to communicate with LiteCommunication on HTTP fallback. Status Code: {0}, Content: {1}", responseHttp.StatusCode, responseHttp.Content);
                    throw new Exception($"LiteCommunication failed with status code: {responseHttp.StatusCode}");
                }
            }
            catch (Exception ex) when (!IsConnectionRelatedError(ex))
            {
                // Not a connection error, re-throw immediately (business logic errors)
                throw;
            }
            catch (Exception httpEx)
            {
                // Connection error on HTTP fallback, both attempts failed
                JobContext.Logger.Error("Both HTTPS and HTTP communication attempts failed. Final error: {0}", httpEx.Message);
                throw;
            }
        }

        /// <summary>
        /// Determines if an exception is related to connection issues that warrant protocol fallback
        /// </summary>
        private static bool IsConnectionRelatedError(Exception ex)
        {
            // HttpRequestException and SocketException count directly. A cancellation exception
            // counts only when the token it carries has not been canceled, so a cancel through
            // that token passes straight through. Inner exceptions are checked recursively, so a
            // wrapped SocketException also triggers the fallback.
            return ex is HttpRequestException || 
                   ex is SocketException || 
                   (ex is TaskCanceledException taskCanceled && !taskCanceled.CancellationToken.IsCancellationRequested) || 
                   (ex is OperationCanceledException operationCanceled && !operationCanceled.CancellationToken.IsCancellationRequested) ||
                   (ex.InnerException != null && IsConnectionRelatedError(ex.InnerException));
        }

        /// <summary>
        /// Processes a successful HTTP/HTTPS response by decrypting and deserializing the content
        /// </summary>
        private T ProcessSuccessfulResponse<T>(Refit.IApiResponse<string> response) where T : LiteCommunicationResponse
        {
            // Invalid base64 content throws FormatException, which is not connection-related, so
            // it does not trigger the fallback.
            var responseRaw = keyringLegacy.Decrypt(Convert.FromBase64String(response.Content!));
            // Deserialize uses default options, not legacySerializer, so property names must match
            // T's case exactly. A body that decrypts to JSON null yields null, which becomes the
            // JsonException below.
            var responseObj = JsonSerializer.Deserialize<T>(responseRaw);
            if (responseObj == null)
            {
                JobContext.Logger.Error("Failed to deserialize LiteCommunicationResponse from decrypted data.");
                throw new JsonException("Deserialization of LiteCommunicationResponse failed.");
            }
            return responseObj;
        }

        /// <summary>
        /// Gets HTTP client settings for the specified protocol
        /// </summary>
        private HttpClientSettings GetHttpClientSettings(string hostAddress, bool useHttps = true)
        {
            string protocol = useHttps ? "https" : "http";
            // Each call reads agentSettings.CurrentValue, so changes to certificate validation or
            // proxy settings apply to the next request.
            int port = useHttps ? ServiceDefaults.CalleNixPortHttps : ServiceDefaults.CalleNixPortHttp;
            
            return new HttpClientSettings
            {
                Address = $"{protocol}://{hostAddress}:{port}",
                DisableCertificateValidation = agentSettings.CurrentValue.DisableCertificateValidation,
                EnableProxy = agentSettings.CurrentValue.EnableProxy
            };
        }

        private string PrepareLiteCommunicationRequest(LiteCommunicationRequest request)
        {
            string requestSerialized = JsonSerializer.Serialize(request, legacySerializer);
            JobContext.Logger.Verbose("Preparing LiteCommunicationRequest: {0}", requestSerialized);

            // The serialized request becomes a string inside a one-element array, e.g. {"A":1} is
            // sent as ["{\"A\":1}"] before encryption and base64.
            string requestWrapper = JsonSerializer.Serialize(new string[] { requestSerialized }, legacySerializer);
            return Convert.ToBase64String(keyringLegacy.Encrypt(requestWrapper));
        }
    }
}
