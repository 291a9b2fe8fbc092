/*
 * Builds the list of print servers this agent can reach on Windows. Locally installed printers
 * whose port resolves to a TCP/IP address are probed in parallel through the agent HTTP client.
 * The local agent itself is added as a fixed HTTPS endpoint on the loopback address. After every
 * probe has finished, the spooler's shared printer connections add the remote Windows hosts they
 * point to. Each server is passed to the callback as it is found and is also returned in the final
 * list.
 */
using CalleNix.Domain.ExternalServices.WinSpool;
using CalleNix.Domain.Defaults;
using CalleNix.Domain.Models;
using Serilog;
using CalleNix.Domain.ExternalServices.Agent;

namespace CalleNix.Infra.Commons
{
    public class WinPrintServerLister : IPrintServerLister
    {
        private readonly IWinSpoolAdapter winSpool;
        private readonly IPortUtils portUtils;
        private readonly IAgentHttpClient agentHttpClient;

        public WinPrintServerLister(IWinSpoolAdapter winSpool, IPortUtils portUtils, IAgentHttpClient agentHttpClient)
        {
            this.winSpool = winSpool;
            this.portUtils = portUtils;
            this.agentHttpClient = agentHttpClient;
        }

        public List<RemoteServer> GetPrinterServerList(Action<RemoteServer> onFound, CancellationToken cToken)
        {
            List<Vanara.PInvoke.WinSpool.PORT_INFO_2> ports = winSpool.EnumPorts();
            List<Vanara.PInvoke.WinSpool.MONITOR_INFO_2> monitors = winSpool.EnumMonitors();

            List<Vanara.PInvoke.WinSpool.PRINTER_INFO_2> printers = winSpool.EnumPrinters(Vanara.PInvoke.WinSpool.PRINTER_ENUM.PRINTER_ENUM_LOCAL);

            List<Task> collect = [];

            List<RemoteServer> servers = [];

            foreach (Vanara.PInvoke.WinSpool.PRINTER_INFO_2 printer in printers)
            {
                // The spooler keeps several ports for one printer as a comma-separated string, so
                // each name is offered to the port lookup. Printers with no TCP/IP port are
                // skipped.
                List<string> portNames = [.. printer.pPortName.Split(",")];
                TcpIpPrinterPort? port = portUtils.GetTcpIpPrinterPort(portNames, ports, monitors);
                if (port == null)
                {
                    continue;
                }

                // The continuation runs whatever the probe's outcome. Faulted or cancelled probes
                // are dropped silently, and the token is passed only to the probe itself.
                Task task = agentHttpClient
                    .IsPrintServer(port.Ip, cToken)
                    .ContinueWith(resultTask =>
                    {
                        if (!resultTask.IsCompletedSuccessfully)
                        {
                            return;
                        }

                        // Continuations run on pool threads, so the list is locked. A server whose
                        // address is already listed is neither reported nor added again, and
                        // onFound is called while the lock is held.
                        lock (servers)
                        {
                            if (servers.Any(s => s.Address == resultTask.Result.Address))
                            {
                                return;
                            }

                            onFound(resultTask.Result);
                            servers.Add(resultTask.Result);
                        }
                    });

                collect.Add(task);
            }

            RemoteServer me =
                new()
                {
                    Address = new Uri(
                        $"{Uri.UriSchemeHttps}://127.0.0.1:{ServiceDefaults.CalleNixPortHttps}"
                    ),
                    PlatformName = "Windows"
                };

            // The local entry is reported outside the lock, so this call can overlap with onFound
            // calls made from running continuations.
            onFound(me);

            lock (servers)
            {
                servers.Add(me);
            }

            // Waits on the continuations rather than the probes, so a failed probe does not make
            // this throw.
            Task.WaitAll([.. collect]);
            FindWindowsPrintServers(onFound, servers);

            return servers;
        }

        private void FindWindowsPrintServers(
            Action<RemoteServer> onFound,
            List<RemoteServer> servers
        )
        {
            try
            {
                List<Vanara.PInvoke.WinSpool.PRINTER_INFO_2> printers = winSpool.EnumPrinters(
                    Vanara.PInvoke.WinSpool.PRINTER_ENUM.PRINTER_ENUM_CONNECTIONS
                );
                foreach (Vanara.PInvoke.WinSpool.PRINTER_INFO_2 printer in printers)
                {
                    if (
                        !string.IsNullOrWhiteSpace(printer.pServerName)
                        && printer.pServerName.StartsWith(@"\\")
                    )
                    {
                        string[] split = printer.pServerName.Split(@"\");
                        if (split.Length >= 3)
                        {
                            RemoteServer server =
                                new()
                                {
                                    Address = new Uri(
                                        $"{Uri.UriSchemeHttps}://{split[2]}:{ServiceDefaults.CalleNixPortHttps}"
                                    ),
                                    PlatformName = "Windows"
                                };
                            servers.Add(server);
                            onFound(server);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Failed to find remote windows servers");
            }
        }
    }
}
