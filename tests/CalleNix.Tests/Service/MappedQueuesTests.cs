/*
 * Tests the agent as a user station of a separate public server. A virtual queue created there is
 * mapped through the agent's admin API into a local CUPS queue, and unmapping, whether local or
 * ordered by the server, removes that queue again. xUnit builds a new instance for each test, so
 * InitializeAsync creates a fresh, randomly named virtual queue every time. DisposeAsync then
 * removes the mapping, the CUPS queue and the virtual queue in that order. Admin, Send, QueueToken
 * and PublicAddress come from the PublicServer static import.
 */
using System.Diagnostics;
using System.Net;
using System.Net.Http.Json;
using System.Text.Json.Nodes;
using CalleNix.Domain.Commons.Exceptions;
using CalleNix.Domain.Defaults;
using CalleNix.Domain.Features.PopUps.Hubs;
using Microsoft.Extensions.DependencyInjection;
using Xunit;
using static CalleNix.Tests.Service.PublicServer;

namespace CalleNix.Tests.Service;

/// <summary>
/// The running service as a user station: it maps a virtual queue of the public server of
/// tests/public-server.sh to a local CUPS queue.
/// </summary>
[Collection(nameof(RunningService))]
public class MappedQueuesTests(RunningService service) : IAsyncLifetime
{
    private readonly HttpClient publicAdmin = Admin();
    private HttpClient station = null!;
    /// <summary>
    /// vq followed by the first 12 hex digits of a GUID, 14 characters in all. It serves both as
    /// the virtual queue's name and as the expected local CUPS queue name.
    /// </summary>
    private readonly string name = $"vq{Guid.NewGuid():N}"[..14];
    /// <summary>
    /// Read when the instance is built, before anything is mapped, so DisposeAsync deletes the
    /// backend file only if this test created it.
    /// </summary>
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

        // lpstat -v must list the new local queue with a device containing nddvq.
        Assert.Contains("nddvq", CupsPrintJobTests.Run("lpstat", $"-v {name}"));
        var mapped = (await station.GetFromJsonAsync<JsonArray>("mapped-queues"))!.Single(m => m!["virtualQueueId"]!.GetValue<Guid>() == queue)!;
        Assert.Equal(name, mapped["printQueue"]!.GetValue<string>());
        Assert.Equal(PublicAddress, mapped["serverAddress"]!.GetValue<string>());
        // The station's identity is the GUID in the strong-name file, and the public server must
        // list it among this queue's stations.
        var strongName = Guid.Parse(File.ReadAllText(ServiceDefaults.StrongNamePath));
        Assert.Contains(await StationsAtTheServer(), s => s!["id"]!.GetValue<Guid>() == strongName);
        // Mapping the same token a second time is refused with VirtualQueueAlreadyMapped.
        var again = await station.PostAsJsonAsync("mapped-queues", new { VirtualQueueToken = token });
        Assert.Equal(ErrorCodes.VirtualQueueAlreadyMapped, await AdminApiTests.ErrorOf(again));

        Assert.Equal(HttpStatusCode.OK, (await station.DeleteAsync($"mapped-queues?virtualQueueId={queue}")).StatusCode);
        // After unmapping, no device line remains for the queue, and the server lists no stations
        // for it.
        Assert.DoesNotContain($"device for {name}:", CupsPrintJobTests.Run("lpstat", "-v"));
        Assert.Empty(await StationsAtTheServer());
    }

    [Fact]
    public async Task JobOfTheMappedQueueIsPrintedOnThePublicServerWhichReachesTheStationThroughTheUsersUICaller()
    {
        var token = await QueueToken(publicAdmin, queue);
        Assert.Equal(HttpStatusCode.OK, (await station.PostAsJsonAsync("mapped-queues", new { VirtualQueueToken = token })).StatusCode);
        // alice's session runs the UICaller; she leaves the upload's feedback dialog open, as a person does.
        var folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), $"alice-{Guid.NewGuid():N}")).FullName;
        File.SetUnixFileMode(folder, (UnixFileMode)0b111_111_111);
        var answers = Path.Combine(folder, "answers.json");
        // 120 s outlasts the checks below, so the dialog stays open throughout them.
        File.WriteAllText(answers, """{"UploadFeedback": {"DelaySeconds": 120}}""");
        var uiCaller = Path.Combine(AppContext.BaseDirectory, "CalleNix.UICaller.dll");
        using var session = Process.Start("su", $"alice -c \"CALLENIXPOPUP_ANSWERS={answers} exec dotnet {uiCaller}\"")!;
        try
        {
            var clients = service.Host.Services.GetRequiredService<IPopUpClients>();
            Assert.True(await Waiting.Eventually(() => clients.GetUser("alice", Environment.MachineName) != null));

            // Begins behind the licence check: the job's PDF is loaded where CupsJobPreProcess would load it.
            var before = OutputSize();
            var job = await new PdfJobTests(service).ProcessHeldJob("alice", CupsPrintJobTests.MakePdf(), name);
            // The local CUPS job is cancelled, so the growth of the printer output checked below
            // has to come from the public server.
            CupsPrintJobTests.Run("cancel", job.JobId);
            Assert.True(await Waiting.Eventually(() => OutputSize() > before));
            var printed = Path.Combine(Path.GetTempPath(), $"public-{Guid.NewGuid():N}.pdf");
            // Only the bytes after the earlier size belong to this job, and pdftotext must find in
            // them the text that MakePdf wrote.
            File.WriteAllBytes(printed, File.ReadAllBytes(PrinterOutput)[(int)before..]);
            Assert.Contains("Hello agent", CupsPrintJobTests.Run("pdftotext", $"{printed} -"));

            // The job had alice's UICaller connect to the public server's pop-ups hub with the station's
            // token. Through it, the server tells the station that it deleted it from the queue.
            var strongName = Guid.Parse(File.ReadAllText(ServiceDefaults.StrongNamePath)).ToString();
            // The server removes the station only once the log shows that the UICaller registered
            // with the station's id.
            Assert.True(await Waiting.Eventually(() => LogHas("Registering VirtualQueue PopUpClient", strongName)));
            // The station is deleted on the server side only. The station must then drop its local
            // queue and mapping without any local admin call.
            await Send(publicAdmin, HttpMethod.Delete, "admin/user-stations/virtual-queue", new { UserStationId = strongName, VirtualQueueId = queue });
            Assert.True(await Waiting.Eventually(() => !CupsPrintJobTests.Run("lpstat", "-v").Contains($"device for {name}:")));
            Assert.DoesNotContain(await station.GetFromJsonAsync<JsonArray>("mapped-queues"), m => m!["virtualQueueId"]!.GetValue<Guid>() == queue);
        }
        finally
        {
            // Kill(true) ends the whole process tree, so su and the UICaller it started both stop.
            session.Kill(true);
            session.WaitForExit(10000);
        }
    }
}
