/*
 * Keeps a cached copy of the chargeback accounts fetched from the host client and refreshes it
 * once the configured number of minutes has passed, or when a caller forces it. GetAccounts lets
 * one caller in at a time, calls DownloadAccounts when the cache is stale, and keeps the previous
 * copy if the download yields null. Callers get a clone rather than the cached object.
 */
using Microsoft.Extensions.Options;

using CalleNix.Domain.Commons.Exceptions;
using CalleNix.Domain.ExternalServices.Host;
using CalleNix.Domain.Models.HostModels;
using CalleNix.Domain.Models.Settings;

using Serilog;
using System;

namespace CalleNix.Domain.Features.ChargeBack;

public class ChargebackAccountsManager : IChargebackAccountsManager
{
    /// <summary>
    /// Static, so this one gate is shared by every instance of the class, while the cache fields
    /// below belong to each instance.
    /// </summary>
    private static readonly SemaphoreSlim semaphore = new(1, 1);

    private readonly IHostHttpClient hostHttpClient;
    private readonly IOptionsMonitor<AgentSettings> settings;

    private HostAccessAccounts latestAccounts = new();
    /// <summary>
    /// MinValue makes the cache stale on the first call, so the first GetAccounts always downloads.
    /// </summary>
    private DateTimeOffset lastUpdate = DateTimeOffset.MinValue;

    public ChargebackAccountsManager(IHostHttpClient hostHttpClient, IOptionsMonitor<AgentSettings> settings)
    {
        this.hostHttpClient = hostHttpClient;
        this.settings = settings;
    }

    public async Task<HostAccessAccounts> GetAccounts(CancellationToken cToken, bool forceSync = false)
    {
        await semaphore.WaitAsync(cToken);
        try
        {
            // With ProfileTimeUpdate at 10, a cache refreshed 9.5 minutes ago is reused, and at 10
            // minutes it is refreshed.
            if (forceSync || (DateTimeOffset.Now.Subtract(lastUpdate).TotalMinutes >= settings.CurrentValue.ProfileTimeUpdate))
            {               
                var result = await DownloadAccounts(cToken);

                // A failed download leaves lastUpdate unchanged, so the next call tries again.
                if (result != null)
                {
                    lastUpdate = DateTimeOffset.Now;
                    latestAccounts = result;
                }                
            }

            return (HostAccessAccounts)latestAccounts.Clone();
        }
        finally
        {
            semaphore.Release();
        }
    }

    public async Task<HostAccessAccounts?> DownloadAccounts(CancellationToken cToken)
    {
        string[] arguments = ["", "0"]; // Domain and IP which is not use on anywhere on print agent implementation

        try
        {
            Log.Debug("Downloading the latest chargeback accounts");
            var userAccounts = await hostHttpClient.GetAccounts(arguments, cToken);

            // The TimeUpdateException thrown for an unsuccessful reply is caught below, logged and
            // turned into null. Only UriFormatException reaches the caller.
            if (!userAccounts.IsSuccess())
            {
                throw new TimeUpdateException("Error downloading chargeback accounts " + userAccounts.ErrorDescription);
            }
            else
            {
                return userAccounts;
            }
        }
        catch(UriFormatException)
        {   
            throw;
        }
        catch (Exception ex)
        {
            Log.Error("Failed to download the chargeback accounts\n{0}", ex);
        }

        return null;
    }
}
