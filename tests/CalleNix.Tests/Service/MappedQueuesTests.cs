using System.Net;
using System.Net.Http.Json;
using System.Text.Json.Nodes;
using CalleNix.Domain.Commons.Exceptions;
using CalleNix.Domain.Defaults;
using Xunit;
using static CalleNix.Tests.Service.PublicServer;

namespace CalleNix.Tests.Service;

/// <summary>
/// The running service as a user station: it maps a virtual queue of the public server of
/// tests/public-server.sh to a local CUPS queue.
/// </summary>
[Collection(nameof(RunningService))]
public class MappedQueuesTests : IAsyncLifetime
{
    private readonly HttpClient publicAdmin = Admin();
    private HttpClient station = null!;
    private readonly string name = $"vq{Guid.NewGuid():N}"[..14];
    private readonly bool backendExisted = File.Exists(ServiceDefaults.VirtualQueuesBackendPath);
    private Guid queue;

    public async Task InitializeAsync()
    {
        station = await CupsPrintJobTests.AdminClient();
        queue = await CreateVirtualQueue(publicAdmin, name);
    }

    public async Task DisposeAsync()
    {
        await station.DeleteAsync($"mapped-queues?virtualQueueId={queue}");
        CupsPrintJobTests.Run("lpadmin", $"-x {name}");
        await Send(publicAdmin, HttpMethod.Delete, "virtual-queues", new { VirtualQueueId = queue });
        // The backend file the agent writes for mapped queues goes when the test made it.
        if (!backendExisted)
            File.Delete(ServiceDefaults.VirtualQueuesBackendPath);
    }

    private async Task<JsonArray> StationsAtTheServer() =>
        (await publicAdmin.GetFromJsonAsync<JsonArray>($"admin/user-stations?virtualQueueId={queue}"))!;

    [Fact]
    public async Task MappedQueueRegistersTheStationAtThePublicServerAndIsALocalQueueUntilDeleted()
    {
        var token = await QueueToken(publicAdmin, queue);
        Assert.Equal(HttpStatusCode.OK, (await station.PostAsJsonAsync("mapped-queues", new { VirtualQueueToken = token })).StatusCode);

        Assert.Contains("nddvq", CupsPrintJobTests.Run("lpstat", $"-v {name}"));
        var mapped = (await station.GetFromJsonAsync<JsonArray>("mapped-queues"))!.Single(m => m!["virtualQueueId"]!.GetValue<Guid>() == queue)!;
        Assert.Equal(name, mapped["printQueue"]!.GetValue<string>());
        Assert.Equal(PublicAddress, mapped["serverAddress"]!.GetValue<string>());
        var strongName = Guid.Parse(File.ReadAllText(ServiceDefaults.StrongNamePath));
        Assert.Contains(await StationsAtTheServer(), s => s!["id"]!.GetValue<Guid>() == strongName);
        var again = await station.PostAsJsonAsync("mapped-queues", new { VirtualQueueToken = token });
        Assert.Equal(ErrorCodes.VirtualQueueAlreadyMapped, await AdminApiTests.ErrorOf(again));

        Assert.Equal(HttpStatusCode.OK, (await station.DeleteAsync($"mapped-queues?virtualQueueId={queue}")).StatusCode);
        Assert.DoesNotContain($"device for {name}:", CupsPrintJobTests.Run("lpstat", "-v"));
        Assert.Empty(await StationsAtTheServer());
    }
}
