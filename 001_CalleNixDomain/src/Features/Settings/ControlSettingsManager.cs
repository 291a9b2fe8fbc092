using System;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Options;
using CalleNix.Domain.Commons.Computer;
using CalleNix.Domain.Commons.Exceptions;
using CalleNix.Domain.ExternalServices.Host;
using CalleNix.Domain.Models;
using CalleNix.Domain.Models.Settings;
using CalleNix.Domain.Models.Settings.Host;
using Serilog;

namespace CalleNix.Domain.Features.Settings; 

/// <summary>
/// Serves control settings to callers, re-downloading them from the host when a configured number
/// of minutes has passed or when a download is forced. Each successful download is written to the
/// on-disk cache, and the stored instance is replaced. The first call loads the stored instance
/// from that cache, which may yield defaults. Calls are serialized by a semaphore shared by all
/// instances. A failed download leaves the previous settings in place.
/// </summary>
public class ControlSettingsManager : IControlSettingsManager {
    private readonly IComputerMetaDataFactory computerMetaDataFactory;
    private readonly IStrongNameCreator strongNameCreator;
    private readonly IHostHttpClient hostHttpClient;
    private readonly IControlSettingsCache controlSettingsCache;
    private readonly IOptionsMonitor<AgentSettings> agentSettings;
    private readonly IToolParametersFeature toolParametersFeature;
    /// <summary>
    /// The semaphore is static, so only one settings read or refresh runs at a time across every
    /// instance of this class.
    /// </summary>
    private static readonly SemaphoreSlim semaphore = new(1,1);
    private ControlSettings latestCS;
    /// <summary>
    /// The field starts at MinValue, so the elapsed-time check passes on the first call and
    /// triggers a download.
    /// </summary>
    private DateTimeOffset lastUpdate = DateTimeOffset.MinValue;

    public ControlSettingsManager(IComputerMetaDataFactory computerMetaDataFactory,
        IStrongNameCreator strongNameCreator, 
        IHostHttpClient hostHttpClient,
        IControlSettingsCache controlSettingsCache,
        IOptionsMonitor<AgentSettings> agentSettings,
        IToolParametersFeature toolParametersFeature) {
        this.computerMetaDataFactory = computerMetaDataFactory;
        this.strongNameCreator = strongNameCreator;
        this.hostHttpClient = hostHttpClient;
        this.controlSettingsCache = controlSettingsCache;
        this.agentSettings = agentSettings;
        this.toolParametersFeature = toolParametersFeature;
    }

    public async Task<ControlSettings> GetControlSettings(CancellationToken cToken, bool forceDownload = false) {
        await semaphore.WaitAsync(cToken);
        try {
            latestCS ??= controlSettingsCache.GetCache();

            // With ProfileTimeUpdate set to 15, a call made 10 minutes after the last successful
            // download returns the stored settings. A call made at 15 minutes or later downloads
            // again.
            if (forceDownload || DateTimeOffset.Now.Subtract(lastUpdate).TotalMinutes >= agentSettings.CurrentValue.ProfileTimeUpdate) {
                var cs = await DownloadControlSettings(cToken);
                // lastUpdate only moves on success, so after a failed download the next call tries
                // again instead of waiting out the interval.
                if (cs != null) {
                    lastUpdate = DateTimeOffset.Now;
                    controlSettingsCache.UpdateCache(cs);
                    latestCS = cs;
                }
            }

            // Callers get the result of Clone rather than the stored instance held in latestCS.
            return (ControlSettings)latestCS.Clone();
        }
        finally {
            // Released in finally, so an exception that escapes, such as a UriFormatException or a
            // cancellation, does not leave the semaphore held.
            semaphore.Release(1);
        }
    }

    private async Task<ControlSettings?> DownloadControlSettings(CancellationToken cToken) {
        var m = computerMetaDataFactory.Create();
        var sn = strongNameCreator.Create();
        // Identification values are sent with the request in this order: strong name, machine
        // name, primary unicast address, MAC address.
        string[] diag = [sn, m.MachineName, m.PrimaryUnicastAddress, m.MacAddress];
        try {
            Log.Debug("Downloading the latest Control Settings");
            var cs = await hostHttpClient.GetControlSettings(diag, cToken);
            if (!cs.IsSuccess()) {
                // This exception is caught by the general handler below, logged, and turned into a
                // null result.
                throw new TimeUpdateException("Control Settings has a invalid object name");
            }

            // Tool parameters are applied only when the downloaded settings contain at least one.
            if (cs.ToolParameters != null && cs.ToolParameters.Count != 0) {
                toolParametersFeature.ExecuteFeature(cs.ToolParameters);
            }

            return cs;
        } catch (UriFormatException) {
            throw;
        } catch (Exception e) {
            Log.Error("Failed to download control settings\n{0}", e);
        }

        return null;
    }
}
