/*
 * Keeps a cached list of authentication domains downloaded from the host and refreshes it when
 * ProfileTimeUpdate minutes have passed since the last good download, or sooner if a caller forces
 * a sync. GetDomains holds the lock while LoadDomainList replaces the list from the host reply and
 * adds a fixed fallback domain if it is absent. SetDefaultDomain then moves the configured default
 * domain to the front. lastSync moves forward only on a successful download, so a failed download
 * is tried again on the next call.
 */
using Microsoft.Extensions.Options;

using CalleNix.Domain.Commons.Contexts;
using CalleNix.Domain.ExternalServices.Host;
using CalleNix.Domain.Features.Settings;
using CalleNix.Domain.Models.Settings;

using Serilog;

namespace CalleNix.Domain.Features.Authentication;

public class AuthenticationDomains : IAuthenticationDomains
{
    private readonly IHostHttpClient hostHttpClient;
    private readonly IOptionsMonitor<AgentSettings> settings;
    private readonly IControlSettingsManager controlSettingsManager;
    /// <summary>
    /// MinValue makes the first GetDomains call download, because the elapsed minutes are far above
    /// any setting.
    /// </summary>
    private DateTimeOffset lastSync = DateTimeOffset.MinValue;
    private readonly object mutex = new();
    private readonly List<string> domains = new();

    public AuthenticationDomains(IHostHttpClient hostHttpClient, IOptionsMonitor<AgentSettings> settings, IControlSettingsManager controlSettingsManager)
    {
        this.hostHttpClient = hostHttpClient;
        this.settings = settings;
        this.controlSettingsManager = controlSettingsManager;
    }

    /// <summary>
    /// Returns a new list built from the cache, so callers never hold the shared list that is
    /// changed under the lock. Example: with ProfileTimeUpdate 10 and the last success 12 minutes
    /// ago, a download runs; 5 minutes after that, the cached copy is returned without one.
    /// </summary>
    public List<string> GetDomains(CancellationToken cToken, bool forceSync = false)
    {
        lock (mutex)
        {
            if (forceSync || (DateTimeOffset.Now.Subtract(lastSync).TotalMinutes >= settings.CurrentValue.ProfileTimeUpdate))
            {
                var download = LoadDomainList(cToken);
                download.Wait(cToken);

                if (download.Result == true)
                {
                    lastSync = DateTimeOffset.Now;
                }
            }

            return new(domains);
        }
    }

    private async Task<bool> LoadDomainList(CancellationToken cToken)
    {
        bool result = false;
        try
        {
            // On a failed reply or an exception the previous list is kept, and the fallback domain
            // below is still ensured.
            var hasDomains = hostHttpClient.GetDomains(cToken).Result;
            if (hasDomains.Result == Models.HostRequestResult.Success)
            {
                domains.Clear();
                domains.AddRange(hasDomains.DomainList);
                result = true;
            }
            else
            {
                Log.Error("Error downloading domain list: {0}", hasDomains.ErrorDescription);
            }
        }
        catch (Exception ex)
        {            
            Log.Error(ex, "Error while downloading the domain list");
        }

        if (!domains.Contains("torrelioPrint"))
        {            
            domains.Add("torrelioPrint");
        }

        await SetDefaultDomain(cToken);
        return result;
    }

    private async Task SetDefaultDomain(CancellationToken cToken)
    {
        try
        {
            var controlSettings = await controlSettingsManager.GetControlSettings(cToken, forceSynchronize: false);
            string defaultDomain = controlSettings.JobAccounting.DefaultDomain;

            // A default domain is only moved to the front if it is already in the list; one
            // missing from the downloaded list is not added.
            if (!string.IsNullOrWhiteSpace(defaultDomain) && domains.Contains(defaultDomain))
            {
                domains.Remove(defaultDomain);
                domains.Insert(0, defaultDomain);
            }
        }
        catch(Exception ex)
        {
            JobContext.Logger.Error(ex, "Error while getting control settings for default domain");
        }
    }
}
