/*
 * Authenticates a quota viewer login by building a print job from the credentials, running it
 * through the normal authentication step and returning the quotas and identity found. The session
 * id is kept or newly made, and GetFakePrintJob fills the job. A forced domain from control
 * settings may then override the user's domain. The session cache is saved only if the step marked
 * it changed. Any failure is logged, the session's cache entry is passed to RemoveCache, and the
 * exception is rethrown.
 */
using Microsoft.AspNetCore.Http;
using CalleNix.Domain.Features.JobProcessing.Steps;
using CalleNix.Domain.Features.PopUps.Hubs;
using CalleNix.Domain.Features.Settings;
using CalleNix.Domain.Features.SessionMemory;
using CalleNix.Domain.Models;
using CalleNix.Domain.Models.Settings.Host;

namespace CalleNix.Domain.Features.Authentication.QuotaViewer;

public class QuotaViewerAuthenticator : IQuotaViewerAuthenticator
{
    private readonly ISessionMemoryCache sessionMemoryCache;
    private readonly ISettingsLoader settingsLoader;
    private readonly IAuthenticationStep authenticationStep;
    private readonly IControlSettingsManager controlSettingsManager;
    private readonly IPopUpClients popupClients;

    public QuotaViewerAuthenticator(
        ISessionMemoryCache sessionMemoryCache,
        ISettingsLoader settingsLoader,
        IAuthenticationStep authenticationStep,
        IControlSettingsManager controlSettingsManager,
        IPopUpClients popupClients
    )
    {
        this.sessionMemoryCache = sessionMemoryCache;
        this.settingsLoader = settingsLoader;
        this.authenticationStep = authenticationStep;
        this.controlSettingsManager = controlSettingsManager;
        this.popupClients = popupClients;
    }

    public async Task<QuotaViewerResult> Authenticate(QuotaViewerCredentials cred, ConnectionInfo conn, CancellationToken cToken)
    {
        string sessionId = cred.SessionId;
        // Starts as an empty job so the catch block has a job to pass to RemoveCache even if
        // building the real one throws.
        PrintJob fakeJob = new();
        try
        {
            if (string.IsNullOrEmpty(sessionId))
            {
                // A caller without a session id gets a new GUID, which the result returns for
                // later calls.
                sessionId = Guid.NewGuid().ToString();
            }
            fakeJob = await GetFakePrintJob(cred, sessionId, conn, cToken);

            ControlSettings controlSettings = await controlSettingsManager.GetControlSettings(cToken, false);

            // Runs after the job is built, so a forced domain replaces the one from the
            // credentials and sets Network even for a Local: login.
            if (!string.IsNullOrWhiteSpace(controlSettings.JobAccounting.ForceDomain))
            {
                fakeJob.UserInfo.Domain = controlSettings.JobAccounting.ForceDomain!;
                fakeJob.UserInfo.DomainType = DomainType.Network;
            }

            await authenticationStep.ExecuteStep(fakeJob, cToken);
            SaveSession(fakeJob, sessionId);

            // InteractiveAuth is true only when the session cache carries an AuthPopUpCache entry
            // after the step.
            return new QuotaViewerResult
            {
                Corporate = fakeJob.Quotas.Corporate,
                Private = fakeJob.Quotas.Private,
                DecimalPlaces = fakeJob.Policies.DecimalPlaces,
                SessionId = sessionId,
                DomainName = fakeJob.UserInfo.Domain,
                UserName = fakeJob.UserInfo.Name,
                InteractiveAuth = fakeJob.SessionMemory.Cache != null && fakeJob.SessionMemory.Cache.AuthPopUpCache != null
            };
        }
        catch (Exception ex)
        {
            Serilog.Log.Error("Error in quota viewer authentication: {0}", ex);
            sessionMemoryCache.RemoveCache(fakeJob, sessionId);
            throw;
        }
    }

    private async Task<PrintJob> GetFakePrintJob(QuotaViewerCredentials cred, string sessionId, ConnectionInfo conn, CancellationToken cToken)
    {
        PrintJob fakeJob = new();
        fakeJob.SessionMemory.Cache = sessionMemoryCache.GetCache(fakeJob, sessionId);
        // A Local: prefix marks a local account. For example, Local:PC01 gives domain PC01 with
        // DomainType Local, while CORP stays CORP with DomainType Network.
        string domain = cred.DomainName.Replace("Local:", "");
        bool isLocalDomain = cred.DomainName.StartsWith("Local:");
        await settingsLoader.LoadAdvancedSettings(fakeJob, cToken);
        fakeJob.SessionMemory.EnabledForThisJob = true;
        fakeJob.SessionMemory.TimerApp = TimeSpan.FromMinutes(30);
        string network = conn.RemoteIpAddress?.ToString() ?? string.Empty;
        // Connections from this machine use the machine name as the originating host; all others
        // use the remote IP text, which is empty if there is none.
        fakeJob.OriginatingHost = IsLocal(conn) ? Environment.MachineName : network;
        fakeJob.PopupUser = popupClients.GetUser(cred.Logon, fakeJob.OriginatingHost);
        fakeJob.UserName = cred.Logon;
        fakeJob.UserInfo.Name = cred.Logon;
        fakeJob.UserInfo.Domain = domain;
        fakeJob.UserInfo.DomainType = isLocalDomain ? DomainType.Local : DomainType.Network;
        fakeJob.IsQuotaViewerAuth = true;
        fakeJob.PrinterInfo.Ports.Add(string.Empty);

        return fakeJob;
    }

    private void SaveSession(PrintJob printJob, string sessionId)
    {
        // Writes only when the step flagged the cache as changed.
        if (printJob.SessionMemory.Cache.UpdatePending)
        {
            sessionMemoryCache.SaveCache(printJob, sessionId);
        }
    }

    private static bool IsLocal(ConnectionInfo connection)
    {
        if (connection == null)
        {
            return false;
        }

        string remoteIp = connection.RemoteIpAddress?.ToString() ?? string.Empty;
        string localIp = connection.LocalIpAddress?.ToString() ?? string.Empty;

        if (string.IsNullOrEmpty(remoteIp))
        {
            return false;
        }

        // Counts as local when the remote address is IPv4 or IPv6 loopback or equals the server's
        // own address; a null connection or a missing remote address is not local.
        return remoteIp == "127.0.0.1" || remoteIp == "::1" || remoteIp == localIp;
    }
}
