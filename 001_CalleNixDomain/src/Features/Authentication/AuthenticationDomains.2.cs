/*
 * Keeps an in-memory list of authentication domains downloaded from the host and hands callers
 * copies of it. GetDomains decides under a lock whether the list is stale. If it is,
 * LoadDomainList replaces it from the host, adds the fallback domain constant and lets
 * SetDefaultDomain move the configured default to the front. The list, the sync time and the lock
 * are shared by all callers of one instance, so a read and a refresh never interleave.
 */
using Microsoft.Extensions.Options;
using CalleNix.Domain.Commons.Contexts;
using CalleNix.Domain.ExternalServices.Host;
using CalleNix.Domain.Features.Settings;
using CalleNix.Domain.Models;
using CalleNix.Domain.Models.Settings;

namespace CalleNix.Domain.Features.Authentication;

/// <summary>
/// Gets and updates the domain list from Host
/// </summary>
public class AuthenticationDomains : IAuthenticationDomains
{
    private const string TorrelioDomain = "torrelioPrint";
    /// <summary>
    /// Replaced only by a successful download; a failed one leaves the previous entries in place.
    /// </summary>
    private readonly List<string> domains = [];
    /// <summary>
    /// MinValue makes the first GetDomains call count as stale, so the first call downloads.
    /// </summary>
    private DateTimeOffset lastSync = DateTimeOffset.MinValue;
    private readonly IHostHttpClient hostHttpClient;
    private readonly IOptionsMonitor<AgentSettings> settings;
    private readonly IControlSettingsManager controlSettingsManager;
    private readonly object mutex = new();

    public AuthenticationDomains(IHostHttpClient hostHttpClient, IOptionsMonitor<AgentSettings> settings, IControlSettingsManager controlSettingsManager)
    {
        this.hostHttpClient = hostHttpClient;
        this.settings = settings;
        this.controlSettingsManager = controlSettingsManager;
    }

    public List<string> GetDomains(CancellationToken cToken, bool forceSync = false)
    {
        lock (mutex)
        {
            // Elapsed minutes are compared with ProfileTimeUpdate, which is read from the options
            // monitor on each call, so a changed setting applies on the next call.
            if (forceSync || (DateTimeOffset.Now.Subtract(lastSync).TotalMinutes >= settings.CurrentValue.ProfileTimeUpdate))
            {
                Task<bool> loadDomainsTask = LoadDomainList(cToken);
                loadDomainsTask.Wait(cToken);
                // The sync time moves only on success, so after a failed download the next call
                // tries again instead of waiting a full interval.
                if (loadDomainsTask.Result)
                {
                    lastSync = DateTimeOffset.Now;
                }
            }
            // Returns a copy so callers cannot change the shared list outside the lock.
            return [.. domains];
        }
    }

    private async Task<bool> LoadDomainList(CancellationToken cToken)
    {
        bool result = false;
        try
        {
            HostDomainListResult hostDomains = hostHttpClient.GetDomains(cToken).Result;
            if (hostDomains.Result == HostRequestResult.Success)
            {
                domains.Clear();
                domains.AddRange(hostDomains.DomainList);
                result = true;
            }
            else
            {
                Serilog.Log.Error("Error downloading domain list: {0}", hostDomains.ErrorDescription);
            }
        }
        catch (Exception ex)
        {
            Serilog.Log.Error(ex, "Error while downloading the domain list");
        }
        // Runs whether or not the download worked, so the fallback domain is in the list even when
        // the host cannot be reached.
        if (!domains.Contains(TorrelioDomain))
        {
            domains.Add(TorrelioDomain);
        }
        await SetDefaultDomain(cToken);
        return result;
    }

    private async Task SetDefaultDomain(CancellationToken cToken)
    {
        try
        {
            var controlSettings = await controlSettingsManager.GetControlSettings(cToken, false);
            // A null configured default falls back to the constant. For example, list [A, B,
            // fallback] with default B becomes [B, A, fallback], and a default not in the list
            // leaves the order unchanged.
            var defaultDomain = controlSettings.JobAccounting.DefaultDomain ?? TorrelioDomain;
            if (!string.IsNullOrWhiteSpace(defaultDomain) && domains.Contains(defaultDomain))
            {
                domains.Remove(defaultDomain);
                domains.Insert(0, defaultDomain);
            }
        }
        catch (Exception ex)
        {
            JobContext.Logger.Error(ex, "Error while getting control settings for default domain");
        }
    }
}
