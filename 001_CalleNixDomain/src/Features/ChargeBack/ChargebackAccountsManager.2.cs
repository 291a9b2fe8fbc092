/*
 * Caches the host's chargeback accounts and refreshes them when they are older than
 * ProfileTimeUpdate minutes or a refresh is forced. GetAccounts lets one caller at a time through
 * and calls DownloadAccounts when the cache is stale; if a download returns null, the old accounts
 * are kept. DownloadAccounts fills in blank account codes. It turns host and network failures into
 * null, except UriFormatException, which propagates.
 */
using Microsoft.Extensions.Options;
using CalleNix.Domain.Commons.Exceptions;
using CalleNix.Domain.ExternalServices.Host;
using CalleNix.Domain.Models;
using CalleNix.Domain.Models.HostModels;
using CalleNix.Domain.Models.Settings;

namespace CalleNix.Domain.Features.ChargeBack;

/// <summary>
/// Manages the chargeback accounts.
/// </summary>
public class ChargebackAccountsManager : IChargebackAccountsManager
{
    private readonly IHostHttpClient hostHttpClient;
    private readonly IOptionsMonitor<AgentSettings> settings;
    /// <summary>
    /// Starts empty, so callers get an empty set until the first successful download.
    /// </summary>
    private HostAccessAccounts latestAccounts = new();
    private DateTimeOffset lastUpdate = DateTimeOffset.MinValue;
    /// <summary>
    /// Static, so every instance shares one gate even though each keeps its own cache and
    /// timestamp.
    /// </summary>
    private static readonly SemaphoreSlim semaphore = new(1, 1);

    public ChargebackAccountsManager(IHostHttpClient hostHttpClient, IOptionsMonitor<AgentSettings> settings)
    {
        this.hostHttpClient = hostHttpClient;
        this.settings = settings;
    }

    public async Task<HostAccessAccounts?> GetAccounts(CancellationToken cToken, bool forceSync = false)
    {
        await semaphore.WaitAsync(cToken);
        try
        {
            if (forceSync || ((DateTimeOffset.Now.Subtract(lastUpdate)).TotalMinutes >= settings.CurrentValue.ProfileTimeUpdate))
            {
                var accounts = await DownloadAccounts(cToken);
                // A null download leaves both the cache and the timestamp alone, so the next call
                // tries again.
                if (accounts != null)
                {
                    lastUpdate = DateTimeOffset.Now;
                    latestAccounts = accounts;
                }
            }
            // Handing out a clone keeps callers from changing the cached accounts.
            return (HostAccessAccounts)latestAccounts.Clone();
        }
        finally
        {
            // Released in finally so an exception from the download does not leave the gate closed
            // for later callers.
            semaphore.Release();
        }
    }

    public async Task<HostAccessAccounts?> DownloadAccounts(CancellationToken cToken)
    {
        string[] parameters = new string[] { "", "0" };
        try
        {
            Serilog.Log.Debug("Downloading the latest chargeback accounts");
            HostAccessAccounts accountsFromHost = await hostHttpClient.GetAccounts(parameters, cToken);
            if (!accountsFromHost.IsSuccess())
            {
                // Caught by the general handler below, so a host error becomes a logged null
                // result.
                throw new TimeUpdateException("Error downloading chargeback accounts " + accountsFromHost.ErrorDescription);
            }
            foreach (HostChargebackAccount account in accountsFromHost.Data)
            {
                if (string.IsNullOrWhiteSpace(account.Code))
                {
                    // For example, AccountID 42 with a blank code gets the code "42".
                    account.Code = account.AccountID.ToString();
                }
            }
            return accountsFromHost;
        }
        catch (UriFormatException)
        {
            throw;
        }
        catch (Exception ex)
        {
            Serilog.Log.Error("Failed to download the chargeback accounts\n{0}", ex);
        }
        return null;
    }
}
