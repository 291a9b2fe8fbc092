/*
 * Delays automatic reconnects: loopback servers every 1 s; others by a base of 10, 20, 100 or 300
 * s, chosen by the previous retry count (under 5, 10, 15, then more), plus a random 1 to 9 s. For
 * example, the sixth retry, with a count of 5, waits 21 to 29 s. It never returns null, so
 * reconnecting goes on forever.
 */
using Microsoft.AspNetCore.SignalR.Client;
using System.Security.Cryptography;

namespace CalleNix.Infra.SignalR.Agent.Policies
{
    public class AgentSignalRRetryPolicy(bool isLocalhost, string hostAddress) : IRetryPolicy
    {
        private readonly bool isLocalhost = isLocalhost;
        private readonly string hostAddress = hostAddress;

        public TimeSpan? NextRetryDelay(RetryContext retryContext)
        {
            if (isLocalhost)
            {
                Serilog.Log.Debug("[{0}] Disconnected. Next attempt will be in 1s", hostAddress);
                return TimeSpan.FromSeconds(1);
            }

            int nextRetryTime = RandomNumberGenerator.GetInt32(1, 10);
            nextRetryTime += retryContext.PreviousRetryCount switch
            {
                var x when x < 5 => 10,
                var x when x < 10 => 20,
                var x when x < 15 => 100,
                _ => 300
            };

            Serilog.Log.Debug("[{0}] Disconnected. Next attempt will be in {1}s", hostAddress, nextRetryTime);
            return TimeSpan.FromSeconds(nextRetryTime);
        }
    }
}
