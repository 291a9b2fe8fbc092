using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

using CalleNix.Domain.Commons;
using CalleNix.Domain.Defaults;
using CalleNix.Domain.ExternalServices.Agent;
using CalleNix.Domain.Features.CUPS;
using CalleNix.Domain.Models;

namespace CalleNix.Infra.Commons;

/// <summary>
/// Provides the available servers list strategy on CUPS OS
/// </summary>
public class CupsPrintServerLister : IPrintServerLister
{
	private readonly IAgentHttpClient agentHttpClient;
	private readonly ICupsPrintersParser cupsPrintersParser;
	private readonly IPortUtils portUtils;

	public CupsPrintServerLister(ICupsPrintersParser cupsPrintersParser,
		IPortUtils portUtils, IAgentHttpClient agentHttpClient)
	{
		this.cupsPrintersParser = cupsPrintersParser;
		this.portUtils = portUtils;
		this.agentHttpClient = agentHttpClient;
	}

	public List<RemoteServer> GetPrinterServerList(Action<RemoteServer> onFound, CancellationToken cToken)
	{
		var tasks = new List<Task>();
		var servers = new List<RemoteServer>();
		var printerUris = cupsPrintersParser.Parse()
			.Where(p => p.DeviceUri != null);
		foreach (var printerInfo in printerUris)
		{
			// Printers whose device URI yields no TCP/IP port are skipped and never probed.
			var port = portUtils.GetTcpIpPrinterPort(printerInfo.DeviceUri!);
			if (port == null)
				continue;
			var task = agentHttpClient.IsPrintServer(port.Ip, cToken)
				.ContinueWith(resultTask =>
				{
					// Faulted or cancelled probes are dropped silently; the continuation itself
					// still completes, so Task.WaitAll does not throw for them.
					if (!resultTask.IsCompletedSuccessfully)
						return;
					lock (servers)
					{
						if (servers.Any(s => s.Address == resultTask.Result.Address)) return;
						onFound(resultTask.Result);
						servers.Add(resultTask.Result);
					}
				});

			tasks.Add(task);
		}

		var defaultServer = new RemoteServer()
		{
			Address = new Uri($"https://127.0.0.1:{ServiceDefaults.CalleNixPortHttps}"),
			PlatformName = "Linux"
		};
		onFound(defaultServer);
		lock (servers)
		{
			servers.Add(defaultServer);
		}

		Task.WaitAll(tasks.ToArray());
		return servers;
	}
}
