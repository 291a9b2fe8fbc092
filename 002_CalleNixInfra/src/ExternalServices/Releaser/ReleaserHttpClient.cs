/*
 * Sends releaser requests over HTTP through a Refit client and turns each response into a result
 * or an exception. Each of the three methods rebuilds HttpClientSettings from the current option
 * values, asks the factory for an IReleaserRefitClient built with them, awaits one call and logs
 * the status code. A call counts as successful only when the status code is a success. The two
 * local-station methods also need a non-null body, which they return, while AddServerDocument
 * returns true. In every other case the response's error object is thrown to the caller.
 */
using Refit;
using Microsoft.Extensions.Options;
using CalleNix.Domain.Web;
using System.Text.Json;
using CalleNix.Domain.Commons.Contexts;
using CalleNix.Domain.Models.ReleaserModels;
using CalleNix.Domain.Models.Settings;

namespace CalleNix.Infra.ExternalServices.Releaser;

public class ReleaserHttpClient : IReleaserHttpClient
{
    /// <summary>
    /// Shared by all instances; indentation only matters for the Debug log of response bodies.
    /// </summary>
    private static readonly JsonSerializerOptions jsonOpts = new() { WriteIndented = true };

    /// <summary>
    /// Both option monitors are read through CurrentValue on every call, so a changed releaser
    /// address, proxy flag or certificate flag applies from the next request on.
    /// </summary>
    private readonly IOptionsMonitor<ToolSettings> toolSettings;
    private readonly IOptionsMonitor<AgentSettings> agentSettings;
    private readonly IHttpClientFactory httpClientFactory;

    public ReleaserHttpClient(IOptionsMonitor<ToolSettings> toolSettings, IOptionsMonitor<AgentSettings> agentSettings, IHttpClientFactory httpClientFactory)
    {
        this.toolSettings = toolSettings;
        this.agentSettings = agentSettings;
        this.httpClientFactory = httpClientFactory;
    }

    public async Task<LocalSecurePrintOutput> AddDocument_v2(string[] parameters, CancellationToken cToken)
    {
        JobContext.Logger.Debug("Request POST /JalvaTec/torrelioPrint/Releaser/LocalStationReleaser/AddDocument_v2");

        // The address comes from tool settings, while the certificate-validation and proxy flags
        // come from agent settings.
        var httpSettings = new HttpClientSettings
        {
            Address = toolSettings.CurrentValue.ReleaserAddress,
            DisableCertificateValidation = agentSettings.CurrentValue.DisableCertificateValidation,
            EnableProxy = agentSettings.CurrentValue.EnableProxy
        };

        var client = httpClientFactory.GetInstance<IReleaserRefitClient>(httpSettings);
        var result = await client.AddDocuments_v2(parameters, cToken);

        // The level check uses the global Serilog logger, so the body is serialized only when
        // Debug is enabled there, even though the message itself goes to JobContext.Logger.
        if (Serilog.Log.IsEnabled(Serilog.Events.LogEventLevel.Debug))
        {
            var response = JsonSerializer.Serialize(result.Content, jsonOpts);
            JobContext.Logger.Debug("Response {0} for POST /JalvaTec/torrelioPrint/Releaser/LocalStationReleaser/AddDocument_v2:\n{1}", result.StatusCode, response);
        }

        // A success status with a null body counts as a failure and falls through to the throw.
        if (result.IsSuccessStatusCode && result.Content != null)
            return result.Content;

        throw result.Error;
    }

    public async Task<LocalSecurePrintGenericResult> DeleteDocument(string[] parameters, CancellationToken cToken)
    {
        JobContext.Logger.Debug("Request POST /JalvaTec/torrelioPrint/Releaser/LocalStationReleaser/DeleteDocument");

        var httpSettings = new HttpClientSettings
        {
            Address = toolSettings.CurrentValue.ReleaserAddress,
            DisableCertificateValidation = agentSettings.CurrentValue.DisableCertificateValidation,
            EnableProxy = agentSettings.CurrentValue.EnableProxy
        };

        var client = httpClientFactory.GetInstance<IReleaserRefitClient>(httpSettings);
        var result = await client.DeleteDocument(parameters, cToken);

        if (Serilog.Log.IsEnabled(Serilog.Events.LogEventLevel.Debug))
        {
            var response = JsonSerializer.Serialize(result.Content, jsonOpts);
            JobContext.Logger.Debug("Response {0} for POST /JalvaTec/torrelioPrint/Releaser/LocalStationReleaser/DeleteDocument:\n{1}", result.StatusCode, response);
        }

        if (result.IsSuccessStatusCode && result.Content != null)
            return result.Content;

        throw result.Error;
    }

    /// <summary>
    /// Returns true or throws; it never returns false. The response body is neither read nor
    /// logged, only the status code.
    /// </summary>
    public async Task<bool> AddServerDocument(ServerSecurePrintInput input, CancellationToken cToken = default)
    {
        JobContext.Logger.Debug("Request POST /JalvaTec/torrelioPrint/Releaser/ServerRetention/AddDocument");

        var httpSettings = new HttpClientSettings
        {
            Address = toolSettings.CurrentValue.ReleaserAddress,
            DisableCertificateValidation = agentSettings.CurrentValue.DisableCertificateValidation,
            EnableProxy = agentSettings.CurrentValue.EnableProxy
        };

        var client = httpClientFactory.GetInstance<IReleaserRefitClient>(httpSettings);
        var result = await client.AddServerDocument(input, cToken);

        JobContext.Logger.Debug("Response {0} for POST /JalvaTec/torrelioPrint/Releaser/ServerRetention/AddDocument", result.StatusCode);

        if (result.IsSuccessStatusCode)
            return true;

        throw result.Error;
    }
}
