/*
 * Repeatedly discovers print servers and asks the SignalR client factory to try to create a client
 * for each one, pausing a minute between passes until cancellation. On each pass, the lister
 * receives a callback, OnFound, which hands every reported server to the factory's TryCreate and
 * discards the outcome. The returned list is only logged, as indented JSON, at Debug level. A
 * failed pass is logged and the loop continues. Once cancelled, the loop exits and the manager
 * closes all clients.
 */
using Microsoft.Extensions.Hosting;
using CalleNix.Infra.Commons;
using CalleNix.Domain.Commons;
using Serilog;
using System;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using CalleNix.Infra.ExternalServices.Agent;
using CalleNix.Domain.Models;

namespace CalleNix.UICaller.HostedServices
{
    internal class AgentSignalRIntegration : TorrelioBackgroundService
    {
        private readonly IPrintServerLister printServerLister;
        private readonly IAgentSignalRClientFactory factory;
        private readonly IAgentSignalRClientManager agentSignalRClientManager;

        public AgentSignalRIntegration(
            IPrintServerLister printServerLister,
            IAgentSignalRClientFactory factory,
            IAgentSignalRClientManager agentSignalRClientManager)
        {
            this.printServerLister = printServerLister;
            this.factory = factory;
            this.agentSignalRClientManager = agentSignalRClientManager;
        }

        /// <summary>
        /// Static and shared by every pass, so the options are built once.
        /// </summary>
        private static JsonSerializerOptions jsonOpts = new JsonSerializerOptions { WriteIndented = true };

        protected override async Task ExecuteInternalAsync(CancellationToken cToken)
        {
            while (!cToken.IsCancellationRequested)
            {
                try
                {
                    var remoteServerList = printServerLister.GetPrinterServerList(s =>
                    {
                        OnFound(s, cToken);
                    }, cToken);

                    // The guard skips the serialization cost when Debug logging is off.
                    if (Log.IsEnabled(Serilog.Events.LogEventLevel.Debug))
                        Log.Debug("Server discovery returned:\n{0}", JsonSerializer.Serialize(remoteServerList, jsonOpts));
                }
                catch (Exception ex)
                {
                    // Only the message is logged, not the stack trace. The loop still reaches the
                    // delay, so discovery is retried a minute later.
                    Log.Error("Error in SignalR integration: {0}", ex.Message);
                }

                try
                {
                    await Task.Delay(TimeSpan.FromMinutes(1), cToken);
                }
                catch (OperationCanceledException)
                {
                    // Cancellation during the delay ends the loop at once instead of starting
                    // another pass.
                    break;
                }
            }

            agentSignalRClientManager.CloseAll();
        }

        private void OnFound(RemoteServer server, CancellationToken cToken)
        {
            // Both the success flag and the created client are ignored.
            factory.TryCreate(server, out var _, cToken);
        }
    }
}
