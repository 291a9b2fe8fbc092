/*
 * Wraps each host endpoint in a typed async method. Each method builds a Refit client, sends the
 * parameters, logs request and response at Debug level, and turns the Refit response into a result
 * or an exception. Every call maps the current AgentSettings to HttpClientSettings before asking
 * the factory for a client, so settings changes are seen on the next request. Most methods return
 * Content only for a success status with a non-null body, otherwise rethrowing the response's
 * Error. The upload methods return a bool instead, and CancelJob does not inspect the result. The
 * two printer queries parse a string body with Newtonsoft.Json.
 */
using AutoMapper;
using Microsoft.Extensions.Options;
using CalleNix.Domain.Commons.Contexts;
using CalleNix.Domain.Commons.Exceptions;
using CalleNix.Domain.ExternalServices.Host;
using CalleNix.Domain.Models;
using CalleNix.Domain.Models.Settings;
using CalleNix.Domain.Models.Settings.Host;
using CalleNix.Domain.Web;
using Newtonsoft.Json;
using Refit;
using Serilog;
using System.ComponentModel.DataAnnotations;
using System.Diagnostics.CodeAnalysis;
using System.Text.Json;
using JsonSerializer = System.Text.Json.JsonSerializer;

namespace CalleNix.Infra.ExternalServices.Host
{
    [ExcludeFromCodeCoverage]

    public class HostHttpClient : IHostHttpClient
    {
        /// <summary>
        /// Indented output used only to write requests and responses into Debug logs; no response
        /// is parsed with it.
        /// </summary>
        private static readonly JsonSerializerOptions jsonOpts = new()
        {
            WriteIndented = true
        };

        /// <summary>
        /// Read through CurrentValue on each request, so later settings changes apply to the next
        /// call without rebuilding this class.
        /// </summary>
        private readonly IOptionsMonitor<AgentSettings> agentSettings;
        private readonly IHttpClientFactory httpClientFactory;
        private readonly IMapper mapper;

        public HostHttpClient(IOptionsMonitor<AgentSettings> agentSettings, IHttpClientFactory httpClientFactory, IMapper mapper)
        {
            this.agentSettings = agentSettings;
            this.httpClientFactory = httpClientFactory;
            this.mapper = mapper;
        }

        public async Task<ControlSettings?> GetControlSettings(string[] parameters, CancellationToken cToken)
        {
            Log.Debug("Request POST /JalvaTec/torrelioPrint/Host/Cache/ControlSettings/GetControlSettings52. Parameters: {0}", parameters);
            // The Refit response carries status, content and error instead of throwing on a
            // failure status, so the checks below decide what the caller sees.
            var result = await httpClientFactory.GetInstance<IHostRefitClient>(mapper.Map<HttpClientSettings>(agentSettings.CurrentValue))
                .GetControlSettings(parameters, cToken);
            // Skips serializing the response when Debug is off, since that JSON exists only for
            // the log line.
            if (Log.IsEnabled(Serilog.Events.LogEventLevel.Debug))
            {
                var resultJson = JsonSerializer.Serialize(result.Content, jsonOpts);
                Log.Debug("Response {0} for POST /JalvaTec/torrelioPrint/Host/Cache/ControlSettings/GetControlSettings52:\n{1}", result.StatusCode, resultJson);
            }
            if (result.IsSuccessStatusCode && result.Content != null)
            {
                return result.Content;
            }
            else
            {
                // A failure status, or a success with a null body, rethrows the exception Refit
                // captured for the response.
                throw result.Error;
            }
        }

        /// <summary>
        /// Failure is reported only through the returned bool and an Error log entry; parameters[0]
        /// is logged as the file name, so the array needs at least one element.
        /// </summary>
        public async Task<bool> UploadNPL(string[] parameters, CancellationToken cToken)
        {
            Log.Debug("Request POST /JalvaTec/torrelioPrint/Host/Cache/LogFile/PrintLog. Filename: {0}", parameters[0]);
            var result = await httpClientFactory.GetInstance<IHostRefitClient>(mapper.Map<HttpClientSettings>(agentSettings.CurrentValue))
                .SendPrintLogFile(parameters, cToken);
            Log.Debug("Response {0} for POST /JalvaTec/torrelioPrint/Host/Cache/LogFile/PrintLog", result.StatusCode);
            if (!result.IsSuccessStatusCode)
                Log.Error(result.Error, "Failed to upload NPL {0}: {1}", parameters[0]);
            return result.IsSuccessStatusCode;
        }

        /// <summary>
        /// Same contract as UploadNPL, against the status-log endpoint.
        /// </summary>
        public async Task<bool> UploadNSL(string[] parameters, CancellationToken cToken)
        {
            Log.Debug("Request POST /JalvaTec/torrelioPrint/Host/Cache/LogFile/StatusLog. Filename: {0}", parameters[0]);
            var result = await httpClientFactory.GetInstance<IHostRefitClient>(mapper.Map<HttpClientSettings>(agentSettings.CurrentValue))
                .SendStatusLogFile(parameters, cToken);
            Log.Debug("Response {0} for POST /JalvaTec/torrelioPrint/Host/Cache/LogFile/StatusLog", result.StatusCode);
            if (!result.IsSuccessStatusCode)
                Log.Error(result.Error, "Failed to upload NSL {0}", parameters[0]);
            return result.IsSuccessStatusCode;
        }

        /// <summary>
        /// The body arrives as a string and is parsed with Newtonsoft.Json rather than
        /// System.Text.Json.
        /// </summary>
        public async Task<HostGetPrintersResult> GetPrinters(List<HostGetPrintersQuery> query, CancellationToken cToken)
        {
            Log.Debug("Request POST /JalvaTec/torrelioPrint/Host/Cache/PrinterSettings/GetPrinters. Parameters: {0}", JsonSerializer.Serialize(query, jsonOpts));
            var result = await httpClientFactory.GetInstance<IHostRefitClient>(mapper.Map<HttpClientSettings>(agentSettings.CurrentValue))
                .GetPrinters(query, cToken);
            Log.Debug("Response {0} for POST /JalvaTec/torrelioPrint/Host/Cache/PrinterSettings/GetPrinters: {1}", result.StatusCode, result.Content);
            // An empty or whitespace body, or one that parses to null such as the literal null,
            // falls through to the throw below.
            if (result.IsSuccessStatusCode && !string.IsNullOrWhiteSpace(result.Content))
            {
                var jsonResult = JsonConvert.DeserializeObject<HostGetPrintersResult>(result.Content);
                if (jsonResult != null)
                {
                    return jsonResult;
                }
            }
            // Prefers Refit's error; when the status was a success but no object could be built,
            // Error is null and an InfraException is raised instead.
            throw result.Error ?? (Exception)new InfraException("POST /JalvaTec/torrelioPrint/Host/Cache/PrinterSettings/GetPrinters returned null");
        }

        /// <summary>
        /// Unlike GetPrinters, only a null body is rejected before parsing.
        /// </summary>
        public async Task<HostPrinterDeviceInfo> GetPrinterV2(string[] parameters, CancellationToken cToken)
        {
            Log.Debug("Request POST /JalvaTec/torrelioPrint/Host/Cache/PrinterSettings/GetPrinterV2. Parameters: {0}", JsonSerializer.Serialize(parameters, jsonOpts));
            var result = await httpClientFactory.GetInstance<IHostRefitClient>(mapper.Map<HttpClientSettings>(agentSettings.CurrentValue))
                .GetPrinterV2(parameters, cToken);
            Log.Debug("Response {0} for POST /JalvaTec/torrelioPrint/Host/Cache/PrinterSettings/GetPrinterV2: {1}", result.StatusCode, result.Content);
            if (result.IsSuccessStatusCode && result.Content != null)
            {
                var jsonResult = JsonConvert.DeserializeObject<HostPrinterDeviceInfo>(result.Content);
                if (jsonResult != null)
                {
                    return jsonResult;
                }
            }
            throw result.Error ?? (Exception)new InfraException("POST /JalvaTec/torrelioPrint/Host/Cache/PrinterSettings/GetPrinterV2 returned null");
        }

        /// <summary>
        /// Logs through JobContext.Logger so the entries belong to the current job, while the Debug
        /// check reads the global logger's level.
        /// </summary>
        public async Task<HostPrintResult> Print(string[] parameters, CancellationToken cToken)
        {
            JobContext.Logger.Debug("Request POST /JalvaTec/torrelioPrint/Host/Cache/ControlProfile/GetUserProfileLocalPrint. Parameters: {0}", parameters);
            var result = await httpClientFactory.GetInstance<IHostRefitClient>(mapper.Map<HttpClientSettings>(agentSettings.CurrentValue))
                .GetUserProfileLocalPrint(parameters, cToken);
            if (Log.IsEnabled(Serilog.Events.LogEventLevel.Debug))
            {
                var resultJson = JsonSerializer.Serialize(result.Content, jsonOpts);
                JobContext.Logger.Debug("Response {0} for POST /JalvaTec/torrelioPrint/Host/Cache/ControlProfile/GetUserProfileLocalPrint:\n{1}", result.StatusCode, resultJson);
            }
            if (result.IsSuccessStatusCode && result.Content != null)
            {
                return result.Content;
            }
            else
            {
                throw result.Error;
            }
        }

        /// <summary>
        /// The response is only logged; a failure status neither throws nor reaches the caller.
        /// </summary>
        public async Task CancelJob(string[] parameters, CancellationToken cToken)
        {
            JobContext.Logger.Debug("Request POST /JalvaTec/torrelioPrint/Host/Cache/Authorization/CancelJob. Parameters: {0}", parameters);
            var result = await httpClientFactory.GetInstance<IHostRefitClient>(mapper.Map<HttpClientSettings>(agentSettings.CurrentValue))
                .CancelJob(parameters, cToken);
            if (Log.IsEnabled(Serilog.Events.LogEventLevel.Debug))
            {
                var resultJson = JsonSerializer.Serialize(result.Content, jsonOpts);
                JobContext.Logger.Debug("Response {0} for POST /JalvaTec/torrelioPrint/Host/Cache/Authorization/CancelJob:\n{1}", result.StatusCode, resultJson);
            }
        }

        public async Task<HostAccessAuthenticateResultToSession> AuthenticateUserToSession(string[] parameters, CancellationToken cToken)
        {
            // Unlike the other job calls, the request log omits the parameters.
            JobContext.Logger.Debug("Request POST /JalvaTec/torrelioPrint/Host/Cache/Authentication/AuthenticateUserToSession");
            var result = await httpClientFactory.GetInstance<IHostRefitClient>(mapper.Map<HttpClientSettings>(agentSettings.CurrentValue))
                .AuthenticateUserToSession(parameters, cToken);
            if (Log.IsEnabled(Serilog.Events.LogEventLevel.Debug))
            {
                var resultJson = JsonSerializer.Serialize(result.Content, jsonOpts);
                JobContext.Logger.Debug("Response {0} for POST /JalvaTec/torrelioPrint/Host/Cache/Authentication/AuthenticateUserToSession:\n{1}", result.StatusCode, resultJson);
            }
            if (result.IsSuccessStatusCode && result.Content != null)
            {
                return result.Content;
            }
            else
            {
                throw result.Error;
            }
        }

        /// <summary>
        /// Returns the same result type as AuthenticateUserToSession, read from the
        /// session-information endpoint.
        /// </summary>
        public async Task<HostAccessAuthenticateResultToSession> GetSessionInformation(string[] parameters, CancellationToken cToken)
        {
            JobContext.Logger.Debug("Request POST /JalvaTec/torrelioPrint/Host/Cache/ControlProfile/GetSessionInformation. Parameters: {0}", parameters);
            var result = await httpClientFactory.GetInstance<IHostRefitClient>(mapper.Map<HttpClientSettings>(agentSettings.CurrentValue))
                .GetSessionInformation(parameters, cToken);
            if (Log.IsEnabled(Serilog.Events.LogEventLevel.Debug))
            {
                var resultJson = JsonSerializer.Serialize(result.Content, jsonOpts);
                JobContext.Logger.Debug("Response {0} for POST /JalvaTec/torrelioPrint/Host/Cache/ControlProfile/GetSessionInformation:\n{1}", result.StatusCode, resultJson);
            }
            if (result.IsSuccessStatusCode && result.Content != null)
            {
                return result.Content;
            }
            else
            {
                throw result.Error;
            }
        }

        /// <summary>
        /// Takes no parameters; the client call sends only the cancellation token.
        /// </summary>
        public async Task<HostDomainListResult> GetDomains(CancellationToken cToken)
        {
            Log.Debug("Request POST /JalvaTec/torrelioPrint/Host/Cache/UsersManager/GetDomains");
            var result = await httpClientFactory.GetInstance<IHostRefitClient>(mapper.Map<HttpClientSettings>(agentSettings.CurrentValue))
                .GetDomains(cToken);
            if (Log.IsEnabled(Serilog.Events.LogEventLevel.Debug))
            {
                var resultJson = JsonSerializer.Serialize(result.Content, jsonOpts);
                Log.Debug("Response {0} for POST /JalvaTec/torrelioPrint/Host/Cache/UsersManager/GetDomains:\n{1}", result.StatusCode, resultJson);
            }
            if (result.IsSuccessStatusCode && result.Content != null)
            {
                return result.Content;
            }
            else
            {
                throw result.Error;
            }
        }

        /// <summary>
        /// Declared nullable, but a null body leads to the throw branch, so null is not returned
        /// from here.
        /// </summary>
        public async Task<Domain.Models.HostModels.HostAccessAccounts?> GetAccounts(string[] parameters, CancellationToken cToken)
        {
            Log.Debug("Request POST /JalvaTec/torrelioPrint/Host/Cache/Accounts/GetAccounts. Parameters: {0}", parameters);
            var result = await httpClientFactory.GetInstance<IHostRefitClient>(mapper.Map<HttpClientSettings>(agentSettings.CurrentValue))
                .GetAccounts(parameters, cToken);
            if (Log.IsEnabled(Serilog.Events.LogEventLevel.Debug))
            {
                var resultJson = JsonSerializer.Serialize(result.Content, jsonOpts);
                Log.Debug("Response {0} for POST /JalvaTec/torrelioPrint/Host/Cache/Accounts/GetAccounts:\n{1}", result.StatusCode, resultJson);
            }
            if (result.IsSuccessStatusCode && result.Content != null)
            {
                return result.Content;
            }
            else
            {
                throw result.Error;
            }
        }

        public async Task<HostPrinterDeviceInfo> AddPrinter(string[] parameters, CancellationToken cToken)
        {
            Log.Debug("Request POST /JalvaTec/torrelioPrint/Host/Cache/PrinterSettings/AddPrinter. Parameters: {0}", parameters);
            var result = await httpClientFactory.GetInstance<IHostRefitClient>(mapper.Map<HttpClientSettings>(agentSettings.CurrentValue))
                .AddPrinter(parameters, cToken);
            if (Log.IsEnabled(Serilog.Events.LogEventLevel.Debug))
            {
                var resultJson = JsonSerializer.Serialize(result.Content, jsonOpts);
                Log.Debug("Response {0} for POST /JalvaTec/torrelioPrint/Host/Cache/PrinterSettings/AddPrinter:\n{1}", result.StatusCode, resultJson);
            }
            // Accepts an empty body: a success status with no content yields a new result marked
            // Success, so callers can still check Result.
            if (result.IsSuccessStatusCode)
            {
                return result.Content ?? new() { Result = HostRequestResult.Success };
            }
            else
            {
                throw result.Error;
            }
        }

        /// <summary>
        /// Same contract as Print: a successful response with a body is returned, anything else
        /// rethrows Refit's error.
        /// </summary>
        public async Task<HostJobCostResult> GetJobCost(string[] parameters, CancellationToken cToken)
        {
            JobContext.Logger.Debug("Request POST /JalvaTec/torrelioPrint/Host/Cache/ControlProfile/GetJobCost. Parameters: {0}", parameters);
            var result = await httpClientFactory.GetInstance<IHostRefitClient>(mapper.Map<HttpClientSettings>(agentSettings.CurrentValue))
                .GetJobCost(parameters, cToken);
            if (Log.IsEnabled(Serilog.Events.LogEventLevel.Debug))
            {
                var resultJson = JsonSerializer.Serialize(result.Content, jsonOpts);
                JobContext.Logger.Debug("Response {0} for POST /JalvaTec/torrelioPrint/Host/Cache/ControlProfile/GetJobCost:\n{1}", result.StatusCode, resultJson);
            }
            if (result.IsSuccessStatusCode && result.Content != null)
            {
                return result.Content;
            }
            else
            {
                throw result.Error;
            }
        }
    }
}
