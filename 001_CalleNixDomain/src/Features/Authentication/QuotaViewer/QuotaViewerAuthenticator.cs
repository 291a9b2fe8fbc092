/*
 * Authenticates a quota viewer request by running the normal authentication step on a PrintJob
 * built from the credentials. It reuses the caller's session ID or creates one, and attaches that
 * session's cache to the job. It loads advanced settings, fills in user and host details, and
 * applies any forced domain from control settings. It then authenticates, saves the session cache
 * if it changed, and returns quotas and identity. On any failure it logs, removes the session
 * cache and rethrows.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;
using CalleNix.Domain.Features.JobProcessing.Steps;
using CalleNix.Domain.Features.SessionMemory;
using CalleNix.Domain.Features.Settings;
using CalleNix.Domain.Models;
using Serilog;

namespace CalleNix.Domain.Features.Authentication.QuotaViewer
{
    public class QuotaViewerAuthenticator : IQuotaViewerAuthenticator
    {
        private readonly ISessionMemoryCache sessionMemoryCache;
        private readonly ISettingsLoader settingsLoader;
        private readonly IAuthenticationStep authenticationStep;
        private readonly IControlSettingsManager controlSettingsManager;

        public QuotaViewerAuthenticator(ISessionMemoryCache sessionMemoryCache, ISettingsLoader settingsLoader, IAuthenticationStep authenticationStep, IControlSettingsManager controlSettingsManager)
        {
            this.sessionMemoryCache = sessionMemoryCache;
            this.settingsLoader = settingsLoader;
            this.authenticationStep = authenticationStep;
            this.controlSettingsManager = controlSettingsManager;
        }

        public async Task<QuotaViewerResult> Authenticate(QuotaViewerCredentials cred, ConnectionInfo conn, CancellationToken cToken)
        {
            string sessionId = cred.SessionId;
            // Set before the try so the catch block has a job to pass to RemoveCache even when
            // GetFakePrintJob throws.
            PrintJob fakeJob = new();
            try
            {
                if (string.IsNullOrEmpty(sessionId))
                {
                    // A missing session ID starts a new session. The generated ID is returned in
                    // the result so the caller can send it back.
                    sessionId = Guid.NewGuid().ToString();
                }

                fakeJob = await this.GetFakePrintJob(cred, sessionId, conn, cToken);

                var controlSettings = await this.controlSettingsManager.GetControlSettings(cToken, false);
                // Applied before the authentication step, so a configured forced domain overrides
                // the domain from the credentials and is treated as a network domain.
                if (!string.IsNullOrWhiteSpace(controlSettings.JobAccounting.ForceDomain))
                {
                    fakeJob.UserInfo.Domain = controlSettings.JobAccounting.ForceDomain;
                    fakeJob.UserInfo.DomainType = DomainType.Network;
                }

                await authenticationStep.ExecuteStep(fakeJob, cToken);
                // Runs after authentication so cache changes made by the step are persisted.
                this.SaveSession(fakeJob, sessionId);

                return new QuotaViewerResult() 
                { 
                    Corporate = fakeJob.Quotas.Corporate,
                    Private = fakeJob.Quotas.Private,
                    DecimalPlaces = fakeJob.Policies.DecimalPlaces,
                    SessionId = sessionId,
                    DomainName = fakeJob.UserInfo.Domain,
                    UserName = fakeJob.UserInfo.Name,
                    InteractiveAuth = (fakeJob.SessionMemory.Cache != null && fakeJob.SessionMemory.Cache.AuthPopUpCache != null),
                };
            }
            catch (Exception e)
            {
                Log.Error("Error in quota viewer authentication: {0}", e);
                // The cache is discarded even for a session ID generated moments ago. The bare
                // throw keeps the original stack trace.
                this.sessionMemoryCache.RemoveCache(fakeJob, sessionId);
                throw;
            }
        }

        private async Task<PrintJob> GetFakePrintJob(QuotaViewerCredentials cred, string sessionId, ConnectionInfo conn, CancellationToken cToken)
        {
            PrintJob fakeJob = new();
            fakeJob.SessionMemory.Cache = this.sessionMemoryCache.GetCache(fakeJob, sessionId);
            // A "Local:" prefix marks a local domain: "Local:PC1" gives domain "PC1" of type
            // Local, and "CORP" gives a network domain.
            string domain = cred.DomainName.Replace("Local:", "");
            bool isLocalDomain = cred.DomainName.StartsWith("Local:");
            await this.settingsLoader.LoadAdvancedSettings(fakeJob, cToken);
            fakeJob.SessionMemory.EnabledForThisJob = true;
            // Turns on session memory for this job with a 30-minute timer.
            fakeJob.SessionMemory.TimerApp = TimeSpan.FromMinutes(30);

            string originatingHost = conn.RemoteIpAddress?.ToString() ?? string.Empty;
            // A local connection reports this machine's name. Otherwise the host is the remote IP,
            // or empty when the remote address is missing.
            fakeJob.OriginatingHost = IsLocal(conn) ? Environment.MachineName : originatingHost;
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
            // Saves only when the cache is flagged as having pending updates.
            if (printJob.SessionMemory.Cache.UpdatePending)
            {
                this.sessionMemoryCache.SaveCache(printJob, sessionId);
            }
        }
        private static bool IsLocal(ConnectionInfo connection)
        {
            if (connection is null)
            {
                return false;
            }

            string remoteIP = connection.RemoteIpAddress?.ToString() ?? string.Empty;
            string localIP = connection.LocalIpAddress?.ToString() ?? string.Empty;

            if (string.IsNullOrEmpty(remoteIP))
            {
                return false;
            }

            // Local means the remote address is the IPv4 or IPv6 loopback, or equals the server's
            // own local address. A null connection or a missing remote address is never local.
            return remoteIP == "127.0.0.1"
                || remoteIP == "::1"
                || remoteIP == localIP;
        }
    }
}
