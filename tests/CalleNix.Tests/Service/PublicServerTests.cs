/*
 * Tests of the public print server's admin and station APIs, as seen from outside its namespace.
 * Each test gets an admin client from the script's token and a fresh queue name. RegisteredStation
 * chains create queue, queue token and station registration into a station client. The tests then
 * check HTTP status codes, error codes, Postgres rows read through Scalar and the bytes written to
 * the test printer's output file. Each test deletes the queues it created. Tests run in the
 * RunningService collection, so they share one started host.
 */
using System.IdentityModel.Tokens.Jwt;
using System.Net;
using System.Net.Http.Json;
using System.Text.Json.Nodes;
using CalleNix.Domain.Commons.Exceptions;
using CalleNix.Domain.Defaults;
using Xunit;
using static CalleNix.Tests.Service.PublicServer;

namespace CalleNix.Tests.Service;

/// <summary>
/// The public print server's admin API and its public API (6564) as a user station calls them, on
/// the agent that tests/public-server.sh runs in its own namespaces.
/// </summary>
[Collection(nameof(RunningService))]
public class PublicServerTests
{
    /// <summary>
    /// xUnit builds a new class instance for each test, so every test runs the script again and
    /// fails early if the public server is not up.
    /// </summary>
    private readonly HttpClient admin = Admin();
    /// <summary>
    /// "vq" plus 32 hex digits, cut to 14 characters: "vq" and the first 12 hex digits. The ban
    /// test appends "b" for a second queue.
    /// </summary>
    private readonly string name = $"vq{Guid.NewGuid():N}"[..14];

    /// <summary>
    /// The register answer's body is the station's own token, which becomes the bearer of the
    /// returned client. Queue-token clients default to the virtual-queues/ base, so "register"
    /// posts to virtual-queues/register.
    /// </summary>
    private async Task<(Guid Queue, string QueueToken, Guid Station, HttpClient Client)> RegisteredStation()
    {
        var queue = await CreateVirtualQueue(admin, name);
        var queueToken = await QueueToken(admin, queue);
        var stationId = Guid.NewGuid();
        var registered = await Client(queueToken).PostAsJsonAsync("register", new { StrongName = stationId, HostName = "station" });
        return (queue, queueToken, stationId, Client(await registered.Content.ReadAsStringAsync()));
    }

    [Fact]
    public async Task VirtualQueueOnARealQueueIsKeptInPostgresWithItsToken()
    {
        // A real queue that does not exist is refused before any virtual queue is stored.
        var unknown = await admin.PostAsJsonAsync("virtual-queues", new { VirtualQueueName = name, RealQueueName = "noqueue" });
        Assert.Equal(ErrorCodes.RealPrintQueueNotFound, await AdminApiTests.ErrorOf(unknown));

        var queue = await CreateVirtualQueue(admin, name);
        Assert.Equal("testq", await Scalar("""SELECT "RealQueueName" FROM "VirtualQueues" WHERE "Id" = @id""", queue));
        Assert.Contains(await admin.GetFromJsonAsync<JsonArray>("virtual-queues"), q => q!["id"]!.GetValue<Guid>() == queue);
        // Moving the queue to an unknown real queue is refused, and the row still names testq
        // afterwards.
        var moved = await admin.PatchAsJsonAsync("virtual-queues", new { VirtualQueueId = queue, RealQueueName = "otherq" });
        Assert.Equal(ErrorCodes.RealPrintQueueNotFound, await AdminApiTests.ErrorOf(moved));
        Assert.Equal("testq", await Scalar("""SELECT "RealQueueName" FROM "VirtualQueues" WHERE "Id" = @id""", queue));

        // The token names the public address the stations register at, and is given again while valid.
        var token = await QueueToken(admin, queue);
        Assert.Equal(PublicAddress, new JwtSecurityToken(token).Claims.First(c => c.Type == "PublicAddress").Value);
        // While the token is valid, asking again returns the same string instead of a new token.
        Assert.Equal(token, await QueueToken(admin, queue));
        Assert.Equal(HttpStatusCode.OK, (await Send(admin, HttpMethod.Delete, "virtual-queues/tokens", new { VirtualQueueId = queue })).StatusCode);
        // Postgres COUNT(*) comes back as a 64-bit value, hence the 0L.
        Assert.Equal(0L, await Scalar("""SELECT COUNT(*) FROM "VirtualQueueTokens" WHERE "VirtualQueueId" = @id""", queue));

        Assert.Equal(HttpStatusCode.OK, (await Send(admin, HttpMethod.Delete, "virtual-queues", new { VirtualQueueId = queue })).StatusCode);
        // ExecuteScalar gives null when the query finds no row.
        Assert.Null(await Scalar("""SELECT "Id" FROM "VirtualQueues" WHERE "Id" = @id""", queue));
    }

    [Fact]
    public async Task RegisteredStationPrintsOnThePublicServersRealQueue()
    {
        var (queue, queueToken, _, station) = await RegisteredStation();
        // Matching the claim type by its ending accepts both a short "role" type and a long URI
        // claim type.
        Assert.Equal("UserStation", new JwtSecurityToken(station.DefaultRequestHeaders.Authorization!.Parameter).Claims.First(c => c.Type.EndsWith("role")).Value);
        Assert.Equal("Driverless CUPS Printing", await Client(queueToken).GetStringAsync("driver"));
        // Behind a reverse proxy on the server's machine, each client it forwards has a rate-limit window of its own.
        var driver = $"https://127.0.0.1:{ServiceDefaults.CalleNixPublicPortHttps}/api/v1/virtual-queues/driver";
        // One curl run repeats "-o /dev/null url" as many times as asked. The -w format prints one
        // status code per request, so each output line is one code.
        string[] Driver(string forwardedFor, int times) => CurlOnServerMachine(
            new[] { "-sk", "-w", "%{http_code}\n", "-H", $"Authorization: Bearer {queueToken}", "-H", $"X-Forwarded-For: {forwardedFor}" }
                .Concat(Enumerable.Range(0, times).SelectMany(_ => new[] { "-o", "/dev/null", driver })));
        // Sending the limit plus one requests from a single forwarded address makes the last one
        // 429. A different forwarded address then still gets its single 200 from its own window.
        Assert.Equal("429", Driver("198.51.100.7", DefaultSettings.RateLimitMaxRequestsPerIp + 1).Last());
        Assert.Equal(["200"], Driver("203.0.113.9", 1));

        // The size before printing is read first so that only the bytes appended by this job are
        // compared.
        var pdf = await File.ReadAllBytesAsync(CupsPrintJobTests.MakePdf());
        var before = OutputSize();
        // A driver other than the queue's "Driverless CUPS Printing" is refused with WrongDriver.
        Assert.Equal(ErrorCodes.WrongDriver, await AdminApiTests.ErrorOf(await Print(station, pdf, "HP Universal Printing PCL 6")));
        Assert.Equal(HttpStatusCode.OK, (await Print(station, pdf)).StatusCode);
        // The test printer of the public server's testq writes what CUPS sends it.
        Assert.True(await Waiting.Eventually(() => OutputSize() >= before + pdf.Length));
        Assert.Equal(before + pdf.Length, OutputSize());
        Assert.Equal(pdf, File.ReadAllBytes(PrinterOutput)[(int)before..]);

        Assert.Equal(HttpStatusCode.OK, (await station.PostAsync("unregister", null)).StatusCode);
        // After unregistering, the station's token no longer grants print access.
        Assert.Equal(ErrorCodes.VirtualQueueAccessDenied, await AdminApiTests.ErrorOf(await Print(station, pdf)));

        // A revoked queue token registers no station.
        await Send(admin, HttpMethod.Delete, "virtual-queues/tokens", new { VirtualQueueId = queue });
        var revoked = await Client(queueToken).PostAsJsonAsync("register", new { StrongName = Guid.NewGuid(), HostName = "station" });
        Assert.Equal(ErrorCodes.InvalidToken, await AdminApiTests.ErrorOf(revoked));
        await Send(admin, HttpMethod.Delete, "virtual-queues", new { VirtualQueueId = queue });
    }

    [Fact]
    public async Task BannedStationIsRefusedUntilUnbannedAndDeletedStationHasNoAccess()
    {
        var (queue, _, stationId, station) = await RegisteredStation();
        // The same station id registers on a second queue, so the station belongs to two queues.
        var second = await CreateVirtualQueue(admin, name + "b");
        await Client(await QueueToken(admin, second)).PostAsJsonAsync("register", new { StrongName = stationId, HostName = "station" });
        var stations = await admin.GetFromJsonAsync<JsonArray>($"admin/user-stations?virtualQueueId={queue}");
        Assert.False(stations!.Single(s => s!["id"]!.GetValue<Guid>() == stationId)!["banned"]!.GetValue<bool>());
        var pdf = await File.ReadAllBytesAsync(CupsPrintJobTests.MakePdf());

        Assert.Equal(HttpStatusCode.OK, (await admin.PostAsJsonAsync("admin/user-stations/ban", new { UserStationId = stationId, Ban = true })).StatusCode);
        var refused = await Print(station, pdf);
        Assert.Equal(HttpStatusCode.Unauthorized, refused.StatusCode);
        Assert.Equal(ErrorCodes.StationIsBanned, await AdminApiTests.ErrorOf(refused));
        // Its pop-up client can't connect to the public pop-ups hub either.
        var hub = await station.PostAsync($"{PublicAddress}PublicPopUps/negotiate?negotiateVersion=1", null);
        Assert.Equal(ErrorCodes.StationIsBanned, await AdminApiTests.ErrorOf(hub));
        // Taking one of its two queues from the banned station leaves it banned.
        await Send(admin, HttpMethod.Delete, "admin/user-stations/virtual-queue", new { UserStationId = stationId, VirtualQueueId = second });
        Assert.Equal(ErrorCodes.StationIsBanned, await AdminApiTests.ErrorOf(await Print(station, pdf)));
        await Send(admin, HttpMethod.Delete, "virtual-queues", new { VirtualQueueId = second });

        Assert.Equal(HttpStatusCode.OK, (await admin.PostAsJsonAsync("admin/user-stations/ban", new { UserStationId = stationId, Ban = false })).StatusCode);
        Assert.Equal(HttpStatusCode.OK, (await Print(station, pdf)).StatusCode);

        // Removing the station from its last queue empties that queue's station list and denies
        // its prints.
        var deleted = await Send(admin, HttpMethod.Delete, "admin/user-stations/virtual-queue", new { UserStationId = stationId, VirtualQueueId = queue });
        Assert.Equal(HttpStatusCode.OK, deleted.StatusCode);
        Assert.Empty((await admin.GetFromJsonAsync<JsonArray>($"admin/user-stations?virtualQueueId={queue}"))!);
        Assert.Equal(ErrorCodes.VirtualQueueAccessDenied, await AdminApiTests.ErrorOf(await Print(station, pdf)));
        await Send(admin, HttpMethod.Delete, "virtual-queues", new { VirtualQueueId = queue });
    }
}
