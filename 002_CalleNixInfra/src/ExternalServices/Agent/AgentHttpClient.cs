/*
 * Wraps calls to the remote agent and virtual-queue server HTTP API behind IAgentHttpClient. Each
 * method builds HttpClientSettings from the current AgentSettings, asks the injected factory for
 * an IAgentRefitClient bound to that address and token, awaits one Refit call, and then maps the
 * response. IsPrintServer throws when it fails. The other methods report failures as failed
 * Results instead: the error has an empty message and carries an "ErrorCode" metadata entry, plus
 * "ErrorMessage" when the server returned a parseable ApiErrorResult body. Apart from the settings
 * monitor, the factory and the logging serializer options, the methods share no state, so calls do
 * not depend on each other's order.
 */
using FluentResults;
using CalleNix.Domain.Commons;
using CalleNix.Domain.Commons.Contexts;
using CalleNix.Domain.Commons.Exceptions;
using CalleNix.Domain.Defaults;
using CalleNix.Domain.ExternalServices.Agent;
using CalleNix.Domain.Features.Loggers;
using CalleNix.Domain.Models;
using CalleNix.Domain.Models.Settings;
using CalleNix.Domain.Models.VirtualQueues;
using Microsoft.Extensions.Options;
using Refit;
using System.Diagnostics;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net.Sockets;
using System.Text.Json;
using CalleNix.Domain.Web;

namespace CalleNix.Infra.ExternalServices.Agent;

public class AgentHttpClient : IAgentHttpClient
{
    /// <summary>
    /// Read through CurrentValue on every call, so a change to AgentSettings applies to the next
    /// request without rebuilding this class.
    /// </summary>
    private readonly IOptionsMonitor<AgentSettings> agentSettings;
    private readonly CalleNix.Domain.Web.IHttpClientFactory httpClientFactory;
    /// <summary>
    /// Used only to pretty-print the IsPrintServer response in debug logs.
    /// </summary>
    private readonly JsonSerializerOptions jsonOpts = new() { WriteIndented = true };

    public AgentHttpClient(IOptionsMonitor<AgentSettings> agentSettings, CalleNix.Domain.Web.IHttpClientFactory httpClientFactory)
    {
        this.agentSettings = agentSettings;
        this.httpClientFactory = httpClientFactory;
    }

    /// <summary>
    /// Turns a bare host or IP into the agent's fixed HTTPS URL and sends an empty token. It uses
    /// DisableCertificateValidation, unlike the other methods, which use
    /// DisablePublicServerCertificateValidation. Failures surface as exceptions, not Results.
    /// </summary>
    public async Task<RemoteServer> IsPrintServer(string serverAddress, CancellationToken cToken)
    {
        JobContext.Logger.Debug("Request POST /api/v1/IsPrintServer with ServerAddress: {0}", serverAddress);

        var httpClientSettings = new HttpClientSettings
        {
            Address = GetAgentUri(serverAddress),
            DisableCertificateValidation = agentSettings.CurrentValue.DisableCertificateValidation,
            EnableProxy = agentSettings.CurrentValue.EnableProxy,
        };

        var apiRes = await httpClientFactory
            .GetInstance<IAgentRefitClient>(httpClientSettings, "")
            .IsPrintServer(cToken);

        // Serializing the response costs work, so it only happens when the static Serilog logger
        // has Debug enabled, even though the message itself goes through JobContext.Logger.
        if (Serilog.Log.IsEnabled(Serilog.Events.LogEventLevel.Debug))
        {
            string json = JsonSerializer.Serialize(apiRes.Content, jsonOpts);
            JobContext.Logger.Debug("Response {0} for POST /api/v1/IsPrintServer:\n{1}", apiRes.StatusCode, json);
        }

        if (!apiRes.IsSuccessStatusCode || apiRes.Content == null)
        {
            // A failed status carries Refit's ApiException in Error, which is rethrown as is. A
            // success status with a null body has no Error, so an InfraException is thrown
            // instead. For example, 200 with an empty body gives "IsPrintServer returned null".
            throw apiRes.Error ?? (Exception)new InfraException("IsPrintServer returned null");
        }

        return apiRes.Content;
    }

    /// <summary>
    /// Registers this station with the server at serverUri and, on success, returns the response
    /// body string. Transport errors and HTTP errors both become failed Results with an ErrorCode.
    /// </summary>
    public async Task<Result<string>> RegisterUserStation(string serverUri, string token, RegisterUserStationInput input, CancellationToken cToken)
    {
        try
        {
            var url = serverUri;
            var httpClientSettings = new HttpClientSettings
            {
                Address = url,
                DisableCertificateValidation = agentSettings.CurrentValue.DisablePublicServerCertificateValidation,
                EnableProxy = agentSettings.CurrentValue.EnableProxy,
            };
            var apiRes = await httpClientFactory
                .GetInstance<IAgentRefitClient>(httpClientSettings, token)
                .RegisterUserStation(input, cToken);
            if (!apiRes.IsSuccessStatusCode)
            {
                ServerLog.Error("POST /api/v1/virtual-queues/register failed with status code {0}: {1}", apiRes.StatusCode, (apiRes.Error as ApiException)?.Content);
                // The server's own error body takes precedence over the status-based mapping. A
                // 403 whose body parses as ApiErrorResult yields the server's Result code and
                // description, not VirtualQueueAccessDenied. The null-forgiving operator relies on
                // TryParseJson producing a value when it returns true.
                if (apiRes.Error is ApiException apiError && apiError.Content.TryParseJson(out ApiErrorResult? errorResult))
                {
                    return GetError(errorResult!);
                }
                // Used only when no error body could be parsed: 401 and 403 map to
                // VirtualQueueAccessDenied, 429 maps to TooManyRequests, and any other failing
                // status maps to Unknown.
                if (apiRes.StatusCode == System.Net.HttpStatusCode.Unauthorized || apiRes.StatusCode == System.Net.HttpStatusCode.Forbidden)
                {
                    return GetError(ErrorCodes.VirtualQueueAccessDenied);
                }
                else if (apiRes.StatusCode == System.Net.HttpStatusCode.TooManyRequests)
                {
                    return GetError(ErrorCodes.TooManyRequests);
                }
                return GetError(ErrorCodes.Unknown);
            }
            // A success status without content is still treated as a failure, because the caller
            // needs the returned string.
            if (apiRes.Content == null)
            {
                ServerLog.Error("POST /api/v1/virtual-queues/register failed: Null API response");
                return GetError(ErrorCodes.Unknown);
            }
            // The string converts implicitly to a successful Result<string>; the non-generic
            // Results from GetError convert to failed ones.
            return apiRes.Content;
        }
        catch (Exception ex)
        {
            ServerLog.Error(ex, "POST /api/v1/virtual-queues/register failed");
            // A TLS handshake failure becomes InvalidServerSslCertificate. Every other exception
            // becomes VirtualQueueServerIsOffline, including an OperationCanceledException from
            // cToken, since the catch takes all exceptions.
            if (ex is HttpRequestException { HttpRequestError: HttpRequestError.SecureConnectionError })
            {
                return GetError(ErrorCodes.InvalidServerSslCertificate);
            }
            return GetError(ErrorCodes.VirtualQueueServerIsOffline);
        }
    }

    /// <summary>
    /// Has the same status and exception mapping as RegisterUserStation. No response body is
    /// needed, so any success status returns Result.Ok.
    /// </summary>
    public async Task<Result> UnregisterUserStation(string serverUri, string token, CancellationToken cToken)
    {
        try
        {
            var url = serverUri;
            var httpClientSettings = new HttpClientSettings
            {
                Address = url,
                DisableCertificateValidation = agentSettings.CurrentValue.DisablePublicServerCertificateValidation,
                EnableProxy = agentSettings.CurrentValue.EnableProxy,
            };
            var apiRes = await httpClientFactory
                .GetInstance<IAgentRefitClient>(httpClientSettings, token)
                .UnregisterVirtualQueue(cToken);
            if (!apiRes.IsSuccessStatusCode)
            {
                ServerLog.Error("POST /api/v1/virtual-queues/unregister failed with status code {0}: {1}", apiRes.StatusCode, (apiRes.Error as ApiException)?.Content);
                if (apiRes.Error is ApiException apiError && apiError.Content.TryParseJson(out ApiErrorResult? errorResult))
                {
                    return GetError(errorResult!);
                }
                if (apiRes.StatusCode == System.Net.HttpStatusCode.Unauthorized || apiRes.StatusCode == System.Net.HttpStatusCode.Forbidden)
                {
                    return GetError(ErrorCodes.VirtualQueueAccessDenied);
                }
                else if (apiRes.StatusCode == System.Net.HttpStatusCode.TooManyRequests)
                {
                    return GetError(ErrorCodes.TooManyRequests);
                }
                return GetError(ErrorCodes.Unknown);
            }
            return Result.Ok();
        }
        catch (Exception ex)
        {
            ServerLog.Error(ex, "POST /api/v1/virtual-queues/unregister failed");
            if (ex is HttpRequestException { HttpRequestError: HttpRequestError.SecureConnectionError })
            {
                return GetError(ErrorCodes.InvalidServerSslCertificate);
            }
            return GetError(ErrorCodes.VirtualQueueServerIsOffline);
        }
    }

    /// <summary>
    /// Fetches the driver string from the server. Its exception mapping is narrower than the other
    /// methods, as described in the catch below.
    /// </summary>
    public async Task<Result<string>> GetVirtualQueueDriver(string serverUri, string token, CancellationToken cToken)
    {
        try
        {
            var url = serverUri;
            var httpClientSettings = new HttpClientSettings
            {
                Address = url,
                DisableCertificateValidation = agentSettings.CurrentValue.DisablePublicServerCertificateValidation,
                EnableProxy = agentSettings.CurrentValue.EnableProxy,
            };
            var apiRes = await httpClientFactory
                .GetInstance<IAgentRefitClient>(httpClientSettings, token)
                .GetVirtualQueueDriver(cToken);
            if (!apiRes.IsSuccessStatusCode)
            {
                ServerLog.Error("GET /api/v1/virtual-queues/driver failed with status code {0}: {1}", apiRes.StatusCode, apiRes.Content);
                if (apiRes.Error is ApiException apiError && apiError.Content.TryParseJson(out ApiErrorResult? errorResult))
                {
                    return GetError(errorResult!);
                }
                if (apiRes.StatusCode == System.Net.HttpStatusCode.Unauthorized || apiRes.StatusCode == System.Net.HttpStatusCode.Forbidden)
                {
                    return GetError(ErrorCodes.VirtualQueueAccessDenied);
                }
                else if (apiRes.StatusCode == System.Net.HttpStatusCode.TooManyRequests)
                {
                    return GetError(ErrorCodes.TooManyRequests);
                }
                return GetError(ErrorCodes.Unknown);
            }
            if (apiRes.Content == null)
            {
                ServerLog.Error("GET /api/v1/virtual-queues/driver failed: Null API response");
                return GetError(ErrorCodes.Unknown);
            }
            return apiRes.Content;
        }
        catch (Exception ex)
        {
            ServerLog.Error(ex, "GET /api/v1/virtual-queues/driver failed");
            if (ex is HttpRequestException { HttpRequestError: HttpRequestError.SecureConnectionError })
            {
                return GetError(ErrorCodes.InvalidServerSslCertificate);
            }
            else if (ex.InnerException is SocketException)
            {
                return GetError(ErrorCodes.VirtualQueueServerIsOffline);
            }
            return GetError(ErrorCodes.Unknown);
        }
    }

    /// <summary>
    /// Sends the print job metadata together with the file content as a StreamPart through Print.
    /// The stream is passed through and not disposed here. Only the status code is checked on
    /// success.
    /// </summary>
    public async Task<Result> UploadFile(VirtualQueuesPrintInput input, StreamPart stream, string serverUri, string token, CancellationToken cToken)
    {
        try
        {
            var url = serverUri;
            var httpClientSettings = new HttpClientSettings
            {
                Address = url,
                DisableCertificateValidation = agentSettings.CurrentValue.DisablePublicServerCertificateValidation,
                EnableProxy = agentSettings.CurrentValue.EnableProxy,
            };
            var apiRes = await httpClientFactory
                .GetInstance<IAgentRefitClient>(httpClientSettings, token)
                .Print(input, stream, cToken);
            if (!apiRes.IsSuccessStatusCode)
            {
                ServerLog.Error("POST /api/v1/virtual-queues/print failed with status code {0}: {1}", apiRes.StatusCode, (apiRes.Error as ApiException)?.Content);
                if (apiRes.Error is ApiException apiError && apiError.Content.TryParseJson(out ApiErrorResult? errorResult))
                {
                    return GetError(errorResult!);
                }
                if (apiRes.StatusCode == System.Net.HttpStatusCode.Unauthorized || apiRes.StatusCode == System.Net.HttpStatusCode.Forbidden)
                {
                    return GetError(ErrorCodes.VirtualQueueAccessDenied);
                }
                else if (apiRes.StatusCode == System.Net.HttpStatusCode.TooManyRequests)
                {
                    return GetError(ErrorCodes.TooManyRequests);
                }
                return GetError(ErrorCodes.Unknown);
            }
            return Result.Ok();
        }
        catch (Exception ex)
        {
            ServerLog.Error(ex, "POST /api/v1/virtual-queues/print failed");
            if (ex is HttpRequestException { HttpRequestError: HttpRequestError.SecureConnectionError })
            {
                return GetError(ErrorCodes.InvalidServerSslCertificate);
            }
            else if (ex.InnerException is IOException)
            {
                return GetError(ErrorCodes.FailedToPrintVirtualQueueJob);
            }
            return GetError(ErrorCodes.VirtualQueueServerIsOffline);
        }
    }

    /// <summary>
    /// bypassSslValidation can only loosen validation: if either it or the setting is true,
    /// certificates are not validated (false || true disables validation). A successful status
    /// returns Result.Ok without reading a body.
    /// </summary>
    public async Task<Result> AddMappedQueue(AddMappedQueueInput input, bool bypassSslValidation, string serverUri, string token, CancellationToken cToken)
    {
        try
        {
            var url = serverUri;
            var httpClientSettings = new HttpClientSettings
            {
                Address = url,
                DisableCertificateValidation = bypassSslValidation || agentSettings.CurrentValue.DisablePublicServerCertificateValidation,
                EnableProxy = agentSettings.CurrentValue.EnableProxy,
            };
            var apiRes = await httpClientFactory
                .GetInstance<IAgentRefitClient>(httpClientSettings, token)
                .AddMappedQueue(input, cToken);
            if (!apiRes.IsSuccessStatusCode)
            {
                ServerLog.Error("POST /api/v1/admin/mapped-queues failed with status code {0}: {1}", apiRes.StatusCode, (apiRes.Error as ApiException)?.Content);
                if (apiRes.Error is ApiException apiError && apiError.Content.TryParseJson(out ApiErrorResult? errorResult))
                {
                    return GetError(errorResult!);
                }
                if (apiRes.StatusCode == System.Net.HttpStatusCode.Unauthorized || apiRes.StatusCode == System.Net.HttpStatusCode.Forbidden)
                {
                    return GetError(ErrorCodes.VirtualQueueAccessDenied);
                }
                else if (apiRes.StatusCode == System.Net.HttpStatusCode.TooManyRequests)
                {
                    return GetError(ErrorCodes.TooManyRequests);
                }
                return GetError(ErrorCodes.Unknown);
            }
            return Result.Ok();
        }
        catch (Exception ex)
        {
            ServerLog.Error(ex, "POST /api/v1/admin/mapped-queues failed");
            if (ex is HttpRequestException { HttpRequestError: HttpRequestError.SecureConnectionError })
            {
                return GetError(ErrorCodes.InvalidServerSslCertificate);
            }
            return GetError(ErrorCodes.VirtualQueueServerIsOffline);
        }
    }

    /// <summary>
    /// Builds the agent URL on the fixed port ServiceDefaults.CalleNixPortHttps. Host names and
    /// IPv4 addresses fail the IPv6 check and are used as given.
    /// </summary>
    private string GetAgentUri(string serverAddress)
    {
        if (System.Net.IPAddress.TryParse(serverAddress, out var ip) 
             && ip != null 
             && ip.AddressFamily == System.Net.Sockets.AddressFamily.InterNetworkV6)
        {
            serverAddress = "[" + serverAddress + "]";
        }
        return $"https://{serverAddress}:{ServiceDefaults.CalleNixPortHttps}";
    }

    //HANDLE ERRO
    private Result GetError(ErrorCodes errorCode)
    {
        // The message is left empty; callers identify the failure through the "ErrorCode"
        // metadata, which holds the ErrorCodes value.
        return Result.Fail(new Error("").WithMetadata("ErrorCode", errorCode));
    }

    private Result GetError(ApiErrorResult errorResult)
    {
        // Copies the server-supplied Result code and ErrorDescription into metadata, so the caller
        // can show the server's own text alongside the code.
        return Result.Fail(new Error("").WithMetadata("ErrorCode", errorResult.Result).WithMetadata("ErrorMessage", errorResult.ErrorDescription));
    }

}
