/*
 * Creates and registers one agent client per server host, with the existence check, construction
 * and registration under one lock, so concurrent requests for the same host create a single
 * client. The hub URI keeps only the scheme, host and port of the server address and appends the
 * public or non-public hub path. The certificate setting is read from the current options at
 * creation time. The factory passes itself to each client, so a loopback server can ask that
 * client to create more clients.
 */
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Options;
using CalleNix.Domain.Defaults;
using CalleNix.Domain.Models;
using CalleNix.Domain.Models.Settings;
using CalleNix.Infra.Commons;
using CalleNix.Infra.Native.QtPopUp;

namespace CalleNix.Infra.SignalR.Agent.Factories
{
    public class AgentSignalRClientFactory(ISystemUtils systemUtils, IQtPopUpCaller qtPopUpCaller, IAgentSignalRClientManager agentSignalRClientManager, IHostApplicationLifetime applicationLifetime, IOptionsMonitor<UiCallerSettings> settings) : IAgentSignalRClientFactory
    {
        private readonly ISystemUtils systemUtils = systemUtils;
        private readonly IQtPopUpCaller qtPopUpCaller = qtPopUpCaller;
        private readonly IAgentSignalRClientManager agentSignalRClientManager = agentSignalRClientManager;
        private readonly IHostApplicationLifetime applicationLifetime = applicationLifetime;
        private readonly IOptionsMonitor<UiCallerSettings> settings = settings;
        private readonly object mutex = new();

        public bool TryCreate(RemoteServer server, bool publicServer, string token, out IAgentSignalRClient client)
        {
            client = null;
            
            lock(mutex)
            {
                if (agentSignalRClientManager.Exists(server))
                    return false;

                Serilog.Log.Debug("[{0}] Creating new SignalR client", server.Address);
                string hubPath = publicServer ? ServiceDefaults.PublicPopUpsHubPath : ServiceDefaults.PopUpsHubPath;

                if (!Uri.TryCreate($"{server.Address.Scheme}://{server.Address.Host}:{server.Address.Port}/{hubPath}",
                    UriKind.RelativeOrAbsolute, out Uri uri) || uri == null)
                    return false;

                try
                {
                    string userName = systemUtils.GetUsername();
                    string domain = systemUtils.GetDomainName();

                    Serilog.Log.Debug("User: {0} | Domain: {1}", userName, domain);

                    // The client starts connecting in the background, so connection failures do
                    // not surface here; only username, domain or constructor errors reach the
                    // catch.
                    client = new AgentSignalRClient(
                        uri, userName, domain,
                        publicServer ? settings.CurrentValue.DisablePublicServerCertificateValidation : settings.CurrentValue.DisableCertificateValidation,
                        token,
                        applicationLifetime.ApplicationStopping,
                        qtPopUpCaller,
                        systemUtils,
                        this, agentSignalRClientManager
                    );

                    agentSignalRClientManager.AddClient(server, client);

                    return true;
                }
                catch (Exception ex)
                {
                    Serilog.Log.Error(ex, "[{0}] Error connecting with {1} server", server.Address, server.PlatformName);
                }

                return false;
            }
        }
    }
}
