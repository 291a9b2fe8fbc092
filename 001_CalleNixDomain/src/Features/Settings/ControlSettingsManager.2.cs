/*
 * Gives callers the control settings from memory, loading them from the disk cache on first use.
 * It downloads fresh settings from the host when forced, or when ProfileTimeUpdate minutes have
 * passed since the last successful download. A successful download is written to the cache and
 * replaces the in-memory copy. A failed download keeps the old copy and leaves the timer
 * unchanged, so the next call tries again. One static semaphore makes all calls run one at a time,
 * and callers get a clone instead of the shared object.
 */
namespace CalleNix.Domain.Features.Settings;

using System;
using System.Threading;
using System.Threading.Tasks;
using Commons.Computer;
using Commons.Exceptions;
using ExternalServices.Host;
using Microsoft.Extensions.Options;
using Models.Settings;
using Models.Settings.Host;
using Serilog;

public class ControlSettingsManager : IControlSettingsManager
{
    private readonly IComputerMetaDataFactory computerMetaDataFactory;
    private readonly IStrongNameCreator strongNameCreator;
    private readonly IHostHttpClient hostHttpClient;
    private readonly IToolParametersFeature toolParametersFeature;
    private readonly IControlSettingsCache controlSettingsCache;
    private readonly IOptionsMonitor<AgentSettings> agentSettings;

    private ControlSettings latestCS;
    /// <summary>
    /// Static, so every instance of the manager shares this one permit.
    /// </summary>
    private static readonly SemaphoreSlim semaphore = new(1, 1);
    /// <summary>
    /// MinValue makes the elapsed time on the first call very large, so a download is attempted
    /// then.
    /// </summary>
    private DateTimeOffset lastUpdate = DateTimeOffset.MinValue;

    public ControlSettingsManager(IComputerMetaDataFactory computerMetaDataFactory,IStrongNameCreator strongNameCreator, IHostHttpClient hostHttpClient,
        IControlSettingsCache controlSettingsCache, IOptionsMonitor<AgentSettings> agentSettings, IToolParametersFeature toolParametersFeature)
    {
        this.computerMetaDataFactory = computerMetaDataFactory;
        this.strongNameCreator = strongNameCreator;
        this.hostHttpClient = hostHttpClient;
        this.controlSettingsCache = controlSettingsCache;
        this.agentSettings = agentSettings;
        this.toolParametersFeature = toolParametersFeature;
    }

    public async Task<ControlSettings> GetControlSettings(System.Threading.CancellationToken cToken, bool forceDownload = false)
    {
        await semaphore.WaitAsync(cToken);

        try
        {
            if (latestCS == null)
            {
                latestCS = controlSettingsCache.GetCache();
            }

            // Example: with ProfileTimeUpdate at 30 and the last success 31 minutes ago, 31 >= 30
            // starts a download. At 29 minutes the cached copy is returned.
            if (forceDownload || DateTimeOffset.Now.Subtract(lastUpdate).TotalMinutes >= agentSettings.CurrentValue.ProfileTimeUpdate)
            {
                var latestCS_temp = await DownloadControlSettings(cToken);

                if (latestCS_temp != null)
                {
                    lastUpdate = DateTimeOffset.Now;
                    controlSettingsCache.UpdateCache(latestCS_temp);
                    latestCS = latestCS_temp;
                }
            }


            return (ControlSettings)latestCS.Clone();
        }
        finally
        {
            semaphore.Release();
        }
    }

    private async Task<ControlSettings> DownloadControlSettings(System.Threading.CancellationToken cToken)
    {
        var meta = computerMetaDataFactory.Create();

        var strongName = strongNameCreator.Create();

        var authArray = new[] { strongName, meta.MachineName, meta.PrimaryUnicastAddress, meta.MacAddress };

        try
        {
            Log.Debug("Downloading the latest Control Settings");

            var latestCS_temp = await hostHttpClient.GetControlSettings(authArray, cToken);

            // A response that reports failure is turned into an exception, so the general catch
            // below logs it and null is returned.
            if (!latestCS_temp.IsSuccess())
                throw new TimeUpdateException("Control Settings has a invalid object name");

            if (latestCS_temp.ToolParameters != null && latestCS_temp.ToolParameters.Count > 0)
                toolParametersFeature.ExecuteFeature(latestCS_temp.ToolParameters);

            return latestCS_temp;
        }
        catch (UriFormatException)
        {
            // A malformed host URI is rethrown to the caller instead of being logged as a failed
            // download.
            throw;
        }
        catch (Exception e)
        {
            Log.Error("Failed to download control settings\n{0}", e);
        }

        return null;
    }
}
