/*
 * Decides, per print job, whether the job's host gets a legacy popup client or none. A host that
 * answers the agent's print-server probe is recorded in a shared set and gets null from then on
 * without being probed again. Other hosts are probed on every call and receive a new
 * PopUpLegacyClient. Any failure is logged and also yields null.
 */
using Microsoft.AspNetCore.SignalR;
using CalleNix.Domain.Commons.Contexts;
using CalleNix.Domain.ExternalServices.Agent;
using CalleNix.Domain.Features.PopUps;
using CalleNix.Domain.Legacy.ExternalServices;
using CalleNix.Domain.Legacy.LegacyGlobalization;
using CalleNix.Domain.Legacy.Models;
using CalleNix.Domain.Models;

namespace CalleNix.Domain.Legacy.PopUps.ServerSide
{
    public class PopUpLegacyFactory : IPopUpLegacyFactory
    {
        private readonly IPopUpLegacyHttpClient httpClient;
        private readonly ILegacyGlobalization legacyGlobalization;
        private readonly IAgentHttpClient agentHttpClient;
        /// <summary>
        /// Hosts that answered the probe. Every access locks on the set itself, and entries are
        /// only ever added, so a host stays here for the factory's lifetime.
        /// </summary>
        private readonly HashSet<string> newAgents = new();

        public PopUpLegacyFactory(IPopUpLegacyHttpClient httpClient, ILegacyGlobalization legacyGlobalization, IAgentHttpClient agentHttpClient)
        {
            this.httpClient = httpClient;
            this.legacyGlobalization = legacyGlobalization;
            this.agentHttpClient = agentHttpClient;
        }

        public IPopUpUser? CreateLegacyPopUps(PrintJob job)
        {
            try
            {

                // The check and the add use separate locks, so two calls for the same host may
                // both probe it; HashSet.Add ignores the second entry.
                lock (newAgents)
                {
                    if (newAgents.Contains(job.OriginatingHost))
                    {
                        return null;
                    }
                }

                if (TestIfNewAgent(job.OriginatingHost))
                {
                    lock (newAgents)
                    {
                        newAgents.Add(job.OriginatingHost);
                    }

                    return null;
                }

                return new PopUpLegacyClient(job, httpClient, legacyGlobalization);
            }
            catch (Exception ex)
            {
                JobContext.Logger.Error(ex, "Failed to create legacy popup");
                return null;
            }
        }

        /// <summary>
        /// Blocks on the async probe for at most five seconds. Any exception, timeout included,
        /// counts as not a new agent, so the host gets legacy popups and is probed again on its
        /// next job.
        /// </summary>
        private bool TestIfNewAgent(string host)
        {
            try
            {
                using CancellationTokenSource cts = new CancellationTokenSource(TimeSpan.FromSeconds(5));
                // A non-null RemoteServer means the host answered as a print server.
                RemoteServer? resp = agentHttpClient.IsPrintServer(host, cts.Token).Result;

                return resp != null;
            }
            catch
            {
            }

            return false;
        }
    }
}
