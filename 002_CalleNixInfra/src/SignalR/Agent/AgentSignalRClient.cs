using Microsoft.AspNetCore.Connections;
using Microsoft.AspNetCore.Http.Connections;
using Microsoft.AspNetCore.Http.Connections.Client;
using Microsoft.AspNetCore.SignalR.Client;
using CalleNix.Domain.Commons.DataEventArgs;
using CalleNix.Domain.Commons.Sockets;
using CalleNix.Domain.Defaults;
using CalleNix.Domain.Models;
using CalleNix.Infra.Commons;
using CalleNix.Infra.Native.QtPopUp;
using CalleNix.Infra.SignalR.Agent.Factories;
using CalleNix.Infra.SignalR.Agent.Policies;
using System.Net;
using System.Net.Http;
using System.Net.Security;
using System.Net.WebSockets;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

namespace CalleNix.Infra.SignalR.Agent
{
    public class AgentSignalRClient : IAgentSignalRClient
    {
        private readonly Uri serverUri;
        private readonly string userName;
        private readonly string domainName;
        /// <summary>
        /// Comma-joined network addresses of this machine, computed once and sent as the
        /// StationAddress header on every connection attempt.
        /// </summary>
        private readonly string stationAddresses;
        private readonly bool disableCertValidation;
        /// <summary>
        /// True only when the host is an IP literal that is a loopback address; a host name such as
        /// localhost does not parse as an IP and counts as remote.
        /// </summary>
        private readonly bool isLocalHost;

        private readonly string token;

        /// <summary>
        /// Internal cancellation for the connect loop, its delays and StopAsync; it is cancelled by
        /// the external token through cTokenReg or by Dispose.
        /// </summary>
        private readonly CancellationTokenSource cTokenSource;
        private readonly CancellationTokenRegistration cTokenReg;

        private readonly IQtPopUpCaller qtPopUpCaller;
        private readonly IAgentSignalRClientFactory agentSignalRClientFactory;
        private readonly IAgentSignalRClientManager manager;

        // https://stackoverflow.com/questions/28288777/how-to-know-amount-of-pop-ups-opened-on-windows
        private static readonly SemaphoreSlim Semaphore = new(1, 1);
        /// <summary>
        /// Sources of popup requests that are waiting for or running a popup, locked on the list
        /// itself; the static Semaphore is shared by every instance, so one popup runs at a time
        /// across all servers.
        /// </summary>
        private readonly List<CancellationTokenSource> OngoingPopUps = [];

        /// <summary>
        /// Set by BuildClient before the first await of ConnectWithRetry, so it is assigned when
        /// the constructor returns, unless BuildClient throws.
        /// </summary>
        private HubConnection hubConnection;

        public AgentSignalRClient(
            Uri serverUri,
            string userName,
            string domainName,
            bool disableCertValidation,
            string token,
            CancellationToken cToken,
            IQtPopUpCaller qtPopUpCaller,
            ISystemUtils systemUtils,
            IAgentSignalRClientFactory agentSignalRClientFactory,
            IAgentSignalRClientManager manager
        )
        {
            this.serverUri = serverUri;
            this.userName = userName;
            this.domainName = domainName;
            this.disableCertValidation = disableCertValidation;

            this.token = token;

            this.qtPopUpCaller = qtPopUpCaller;
            this.agentSignalRClientFactory = agentSignalRClientFactory;
            this.manager = manager;

            cTokenSource = new CancellationTokenSource();
            cTokenReg = cToken.Register(() =>
            {
                cTokenSource.Cancel();
            });

            stationAddresses = string.Join(",", systemUtils.GetAllNetworkAddr());
            isLocalHost = IPAddress.TryParse(serverUri.Host, out IPAddress ipAddress) && IPAddress.IsLoopback(ipAddress);

            // Not awaited: the constructor returns before the connection is up, and the loop's
            // outcome is discarded, so its failures never reach the caller.
            ConnectWithRetry().ContinueWith(_ => { });
        }

        // To dectect redundant calls
        private bool disposedValue;


        /// <summary>
        /// Calls StartAsync until it succeeds or the internal token is cancelled; after
        /// cancellation Task.Delay throws and ends the loop. Automatic reconnect covers only drops
        /// after a successful start, so initial failures are retried here.
        /// </summary>
        async Task ConnectWithRetry()
        {
            BuildClient();

            while (!cTokenSource.IsCancellationRequested)
            {
                try
                {
                    await hubConnection.StartAsync(cTokenSource.Token);
                    break;
                }
                catch (Exception ex)
                {
                    // Decide if it is localhost and allow a delay of 1 second for local communication,
                    // or generates a random number to try an external communication
                    int next = isLocalHost ? 1 : RandomNumberGenerator.GetInt32(10, 60);
                    // Loopback servers are retried after 1 s; others after a random 10 to 59 s,
                    // because the upper bound of GetInt32 is exclusive; for example, a draw of 37
                    // waits 37 s.
                    Serilog.Log.Error("[{0}] Error starting new client for address: {1}", serverUri.Host, ex.Message);
                    Serilog.Log.Error("[{0}] Next attempt will be in {1}s", serverUri.Host, next);
                    await Task.Delay(TimeSpan.FromSeconds(next), cTokenSource.Token);
                }
            }
        }

        private void BuildClient()
        {
            HubConnectionBuilder builder = new();
            // The configure callback is chosen once from disableCertValidation; the retry policy
            // applies only after the connection has been established at least once.
            builder.WithUrl(serverUri, disableCertValidation ? ConfigureUnsafeClient : ConfigureSafeClient)
                .WithAutomaticReconnect(new AgentSignalRRetryPolicy(isLocalHost, serverUri.Host));

            hubConnection = builder.Build();

            // Only a loopback server may trigger new connections through PrintServer and
            // PublicPrintServer; only remote servers may issue the queue commands, which this
            // client relays locally.
            if (isLocalHost)
            {
                hubConnection.On("PrintServer", (string serverAddress) =>
                {
                    PrintServer(serverAddress, false);
                });
                hubConnection.On("PublicPrintServer", (string serverAddress, string token) =>
                {
                    PrintServer(serverAddress, true, token);
                });
            }
            else
            {
                hubConnection.On("DeleteVirtualQueue", (string virtualQueueId) =>
                {
                    return DeleteVirtualQueue(virtualQueueId);
                });
                hubConnection.On("AddQueueToContingencyCache", (string printerName, string networkAddress) =>
                {
                    return AddQueueToContingencyCache(printerName, networkAddress);
                });
            }

            hubConnection.On("Disconnect", Disconnect);

            hubConnection.On("GetUserAction", async (string inputJson) =>
            {
                return await GetUserActionAsync(inputJson);
            });

            hubConnection.On("KillPopUps", KillPopUps);
        }


        /// <summary>
        /// Installs callbacks that return true for every server certificate on both the HTTP
        /// handler and the WebSocket transport, then adds the same token and headers as the default
        /// configuration.
        /// </summary>
        private void ConfigureUnsafeClient(HttpConnectionOptions opts)
        {
            Serilog.Log.Debug("[{0}] Using unsafe client", serverUri.Host);

            if (!string.IsNullOrWhiteSpace(token))
                opts.AccessTokenProvider = () => Task.FromResult(token);

            opts.HttpMessageHandlerFactory = (message) =>
            {
                if (message is HttpClientHandler clientHandler)
                    clientHandler.ServerCertificateCustomValidationCallback +=
                        (sender, certificate, chain, sslPolicyErrors) => { return true; };
                return message;
            };

            opts.WebSocketConfiguration = (wsc) =>
            {
                wsc.RemoteCertificateValidationCallback = (_, _, _, _) => true;
            };

            AddMetadataHeaders(opts.Headers);
        }

        private void ConfigureSafeClient(HttpConnectionOptions opts)
        {
            Serilog.Log.Debug("[{0}] Using safe client", serverUri.Host);

            if (!string.IsNullOrWhiteSpace(token))
                opts.AccessTokenProvider = () => Task.FromResult(token);

            AddMetadataHeaders(opts.Headers);
        }

        private void AddMetadataHeaders(IDictionary<string, string> headers)
        {
            headers["StationAddress"] = stationAddresses;
            headers["UserName"] = userName;
            headers["DomainName"] = domainName;
            headers["MachineName"] = Environment.MachineName;
        }

        #region ClientCommands

        /// <summary>
        /// The source is listed before waiting on the semaphore, so KillPopUps and Disconnect can
        /// cancel a request that is still queued; WaitAsync then throws OperationCanceledException
        /// out of the handler, and the inner try releases the semaphore only when it was acquired.
        /// </summary>
        private async Task<string> GetUserActionAsync(string inputJson)
        {
            Serilog.Log.Debug("[{0}] Received GetUserActionAsync command: {1}", serverUri.Host, inputJson);
            CancellationTokenSource cts = new();

            lock (OngoingPopUps)
                OngoingPopUps.Add(cts);

            try
            {
                await Semaphore.WaitAsync(cts.Token);
                try
                {
                    return await qtPopUpCaller.Call(inputJson, cts.Token);
                }
                finally
                {
                    Semaphore.Release();
                }
            }
            finally
            {
                cts.Dispose();
                lock (OngoingPopUps) OngoingPopUps.Remove(cts);
            }
        }

        /// <summary>
        /// Cancels every listed request without removing it; each request removes its own source in
        /// its finally block.
        /// </summary>
        private void KillPopUps()
        {
            Serilog.Log.Debug("[{0}] Received KillPopUps command", serverUri.Host);

            lock (OngoingPopUps)
                foreach (var item in OngoingPopUps)
                    item.Cancel();
        }

        private void PrintServer(string serverAddress, bool publicServer, string token = "")
        {
            Serilog.Log.Debug("[{0}] Received PrintServer command: {1}, {2}", serverUri.Host, serverAddress, publicServer);

            try
            {
                Uri uri = publicServer ? new Uri(serverAddress) : new Uri($"https://{serverAddress}:{ServiceDefaults.CalleNixPortHttps}");
                
                RemoteServer server = new() { Address = uri, PlatformName = "UNKNOWN" };
                agentSignalRClientFactory.TryCreate(server, publicServer, token, out _);
            }
            catch (Exception ex)
            {
                Serilog.Log.Error(ex, "[{0}] Error starting new client for address", serverUri.Host);
            }
        }

        public Task DeleteVirtualQueue(string virtualQueueIdStr)
        {
            Serilog.Log.Debug("[{0}] Received DeleteVirtualQueue command: {1}", serverUri.Host, virtualQueueIdStr);

            try
            {
                if (serverUri.Host == "127.0.0.1")
                {
                    hubConnection?
                        .SendAsync("DeleteVirtualQueue", virtualQueueIdStr)
                        .ContinueWith(_ => { });
                }
                else
                {
                    // Ids that are not GUIDs are dropped silently; valid ones are re-formatted by
                    // ToString into lowercase hyphenated form before forwarding.
                    if (Guid.TryParse(virtualQueueIdStr, out Guid virtualQueueId) && manager.TryGetClient("127.0.0.1", out IAgentSignalRClient client))
                        client.DeleteVirtualQueue(virtualQueueId.ToString());
                }
            }
            catch (Exception ex)
            {
                Serilog.Log.Error(ex, "[{0}] Failed to remove virtual queue: {1}", serverUri.Host, virtualQueueIdStr);
            }

            return Task.CompletedTask;
        }

        public Task AddQueueToContingencyCache(string printerName, string networkAddress)
        {
            Serilog.Log.Debug("[{0}] Received AddQueueToContingencyCache command: {1} | {2}", serverUri.Host, printerName, networkAddress);

            try
            {
                if (serverUri.Host == "127.0.0.1")
                {
                    hubConnection?
                        .SendAsync("AddQueueToContingencyCache", printerName, networkAddress)
                        .ContinueWith(temp => { });
                }
                else
                {
                    if (manager.TryGetClient("127.0.0.1", out IAgentSignalRClient client))
                        client.AddQueueToContingencyCache(printerName, networkAddress);
                }
            }
            catch (Exception ex)
            {
                Serilog.Log.Error(ex, "[{0}] Failed to create contingency cache", serverUri.Host);
            }

            return Task.CompletedTask;
        }

        /// <summary>
        /// Cancels pending popups, holds the handler thread for two seconds, then starts StopAsync
        /// without awaiting it; removing this host from the manager also disposes this instance.
        /// </summary>
        private void Disconnect()
        {
            Serilog.Log.Debug("[{0}] Received Disconnect command", serverUri.Host);

            lock (OngoingPopUps)
                foreach (var item in OngoingPopUps)
                    item.Cancel();

            Thread.Sleep(TimeSpan.FromSeconds(2));

            hubConnection?.StopAsync(cTokenSource.Token).ContinueWith(tsk => { });
            manager.Remove(serverUri.Host);
        }

        #endregion

        /// <summary>
        /// disposedValue makes repeated calls do nothing. The connection is disposed without
        /// awaiting, and the registration is disposed before the source, so the external token can
        /// no longer reach a disposed source.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (disposing)
                {
                    Serilog.Log.Debug("[{0}] Disposing", serverUri.Host);
                    hubConnection?.DisposeAsync().AsTask().ContinueWith(tsk => { });

                    cTokenSource.Cancel();
                    cTokenReg.Dispose();
                    cTokenSource.Dispose();
                }

                disposedValue = true;
            }
        }

        // This code added to correctly implement the disposable pattern.
        public void Dispose()
        {
            // Do not change this code. Put cleanup code in 'Dispose(bool disposing)' method
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
