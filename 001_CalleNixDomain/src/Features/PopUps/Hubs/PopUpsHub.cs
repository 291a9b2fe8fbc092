/*
 * Defines the SignalR hub that local agent clients connect to for pop-ups. On connect it checks
 * access, reads machine, user, domain and station addresses from request headers, and registers
 * the connection once per comma-separated address with IPopUpClients. On disconnect it removes the
 * connection. Clients can also ask it to unmap a virtual queue, which it does only for loopback
 * callers, and to cache a printer for contingency without waiting for the result. ValidateAccess
 * rejects non-loopback callers whenever a public address is configured.
 */
using Microsoft.AspNetCore.SignalR;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Options;
using CalleNix.Domain.Commons.Services;
using CalleNix.Domain.Features.Contingency;
using CalleNix.Domain.Features.Loggers;
using CalleNix.Domain.Models.Settings;
using System.Net;

namespace CalleNix.Domain.Features.PopUps.Hubs;

public class PopUpsHub : Hub
{
    private readonly IPopUpClients popUpClients;
    private readonly IOptionsMonitor<AgentSettings> settings;
    private readonly IServiceScopeFactory serviceScopeFactory;
    private readonly IVirtualQueuesContingencyCache virtualQueuesContingencyCache;

    public PopUpsHub(IPopUpClients popUpClients,
        IOptionsMonitor<AgentSettings> settings, 
        IServiceScopeFactory serviceScopeFactory, 
        IVirtualQueuesContingencyCache virtualQueuesContingencyCache)
    {
        this.popUpClients = popUpClients;
        this.settings = settings;
        this.serviceScopeFactory = serviceScopeFactory;
        this.virtualQueuesContingencyCache = virtualQueuesContingencyCache;
    }

    public override async Task OnConnectedAsync()
    {
        // This runs before the headers are read, so in public-server mode a remote caller gets
        // UnauthorizedAccessException instead of being registered.
        ValidateAccess();
        var headers = Context.GetHttpContext()!.Request.Headers;
        // A connection missing any of the four headers stays open but is never registered, so
        // GetUser cannot find it.
        if (!headers.ContainsKey("MachineName") || 
            !headers.ContainsKey("UserName") ||
            !headers.ContainsKey("DomainName") ||
            !headers.ContainsKey("StationAddress"))
            return;

        var machineName = (string)headers["MachineName"]!;
        var userName = (string)headers["UserName"]!;
        var domainName = (string)headers["DomainName"]!;
        // A conexão SignalR geralmente ocorre em somente 1 address vindo da agent.
        // No entanto, quando é o mesmo computador e a mesma sessão, a conexão ocorre com todos os IPs presentes no header das requisições locais (127.0.0.1, ::1, 0.0.0.0)
        // Sendo assim, registramos todos os endereços de rede informados no header do SignalR
        var rawStationsIP = (string)headers["StationAddress"]!;
        
        var stations = rawStationsIP.Split(",");

        foreach (var station in stations)
        {
            var address = station;
            // Each registration is awaited before the next, so addresses are registered in header
            // order.
            await Task.Run(() => popUpClients.RegisterClient(userName, domainName, machineName, address, Context.ConnectionId));
        }
    }

    public override async Task OnDisconnectedAsync(Exception? exception)
    {      
        await Task.Run(() => popUpClients.UnregisterClient(Context.ConnectionId));
    }

    public async Task DeleteVirtualQueue(string virtualQueueId)
    {
        ValidateAccess();

        var ip = Context.GetHttpContext()?.Connection?.RemoteIpAddress;

        if (!IPAddress.IsLoopback(ip!))
            return;

        // The mapped-queues service is resolved from a new scope that is disposed when the method
        // ends.
        using var scope = serviceScopeFactory.CreateScope();
        var mappedQueuesService = scope.ServiceProvider.GetRequiredService<IMappedQueuesService>();

        // An id that is not a valid Guid is ignored with no reply to the client.
        if (!Guid.TryParse(virtualQueueId, out var id))
            return;

        await mappedQueuesService.UnmapVirtualQueue(id, CancellationToken.None);
    }

    public async Task AddQueueToContingencyCache(string printerName, string networkAddress)
    {
        // The method returns at once while SaveToCache runs on the thread pool. Because the task
        // is discarded, the client never sees its outcome.
        _ = Task
                .Run(() => virtualQueuesContingencyCache.SaveToCache(printerName, networkAddress)) //o Save to Cache será uma chamada assincrona sem atrapalhar a chamada do cliente
                .ContinueWith(_ => { }); //para evitar warnings de fire and forget 
    }

    [Obsolete("Existe apenas para retro compatibilidade")]
    public async Task RegisterClient(string userName, string domainName, string machineName, string address)
    {
        ValidateAccess();
        await Task.Run(() => popUpClients.RegisterClient(userName, domainName, machineName, address, Context.ConnectionId));
    }

    private void ValidateAccess()
    {
        // A configured public address turns on public-server mode, in which only loopback callers
        // may use this hub.
        if (settings.CurrentValue.PublicAddress != null)
        {
            if (!IPAddress.IsLoopback(Context.GetHttpContext()!.Connection.RemoteIpAddress!))
                throw new UnauthorizedAccessException("The default PopUpsHub is not allowed in the Public Server Mode");
        }
    }
}
