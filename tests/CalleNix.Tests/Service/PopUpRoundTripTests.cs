/*
 * Exercises pop-up delivery against the shared running service. The first test checks the
 * connection bookkeeping when a client reconnects. The other two start a second host built by
 * StartUp.ConfigureServices, wait until it has registered a session, and then ask that session for
 * a pop-up. One goes directly through IPopUpUser and the other through the encrypted legacy HTTPS
 * endpoint. The answer each dialog gives comes from a JSON file named in CALLENIXPOPUP_ANSWERS,
 * which must be set before that host starts.
 */
using CalleNix.Domain.Features.PopUps;
using CalleNix.Domain.Features.PopUps.Hubs;
using CalleNix.Domain.Models;
using CalleNix.UICaller.HostBuilders;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Xunit;

namespace CalleNix.Tests.Service;

/// <summary>
/// xUnit shares one RunningService instance across this collection and runs its tests one at a
/// time, so registrations made here are visible to the other tests.
/// </summary>
[Collection(nameof(RunningService))]
public class PopUpRoundTripTests(RunningService service)
{
    [Fact]
    public void ClientThatReconnectsBeforeItsOldConnectionDropsKeepsGettingPopUps()
    {
        var clients = service.Host.Services.GetRequiredService<CalleNix.Domain.Features.PopUps.Hubs.IPopUpClients>();
        // The new connection is registered before the old one is dropped, as a reconnecting client
        // does. Unregistering "old" must not remove the entry that "new" took over.
        clients.RegisterClient("carol", "LOCAL", "station9", "station9", "old");
        clients.RegisterClient("carol", "LOCAL", "station9", "station9", "new");
        clients.UnregisterClient("old");
        Assert.Equal("new", clients.GetUser("carol", "station9")?.ConnectionId);
        // The entry is removed so that later lookups for carol on station9 find nothing.
        clients.UnregisterClient("new");

        var stations = service.Host.Services.GetRequiredService<IPublicPopUpsClients>();
        // A fresh Guid keeps this station apart from any other registration. The lookup below uses
        // the Guid, while registration takes its string form.
        var station = Guid.NewGuid();
        stations.RegisterVirtualQueuesClient("carol", "LOCAL", "station9", station.ToString(), "old");
        stations.RegisterVirtualQueuesClient("carol", "LOCAL", "station9", station.ToString(), "new");
        stations.UnregisterClient("old");
        Assert.Equal("new", stations.GetUserByUserStationId(station)?.ConnectionId);
        stations.UnregisterClient("new");
    }

    [Fact]
    public async Task PopUpSentThroughPopUpUserReturnsTheAnswerGivenAtTheDialog()
    {
        // What the person at the dialog answers, read by the CalleNixPopup stand-in.
        var answers = Path.Combine(Path.GetTempPath(), $"popup-answers-{Guid.NewGuid():N}.json");
        // The Alert entry holds the values asserted below: Retain and the new title "renamed".
        File.WriteAllText(answers, """{"Alert": {"UserAction": "Retain", "NewJobTitle": "renamed"}}""");
        // The variable stays set for the rest of the test process, so each test writes its own
        // file and sets the variable again.
        Environment.SetEnvironmentVariable("CALLENIXPOPUP_ANSWERS", answers);

        using var uiCaller = Host.CreateDefaultBuilder()
            .ConfigureServices((context, services) => StartUp.ConfigureServices(context, services))
            .Build();
        await uiCaller.StartAsync();
        try
        {
            var clients = service.Host.Services.GetRequiredService<CalleNix.Domain.Features.PopUps.Hubs.IPopUpClients>();
            IPopUpUser? user = null;
            // Polls up to 60 times at 500 ms, about 30 seconds, for the UI caller to register
            // under the current user and machine names.
            for (var i = 0; i < 60 && user is null; i++)
            {
                user = clients.GetUser(Environment.UserName, Environment.MachineName);
                if (user is null) await Task.Delay(500);
            }
            Assert.NotNull(user);

            var input = new AlertPopUpInput { PrinterName = "office", JobTitle = "report.pdf", AlertIcon = AlertMessageIcon.Notify };
            // Each call may take up to 30 seconds. The result carries the user action and the job
            // title from the answers file.
            var result = await user!.CallPopUp(input, TimeSpan.FromSeconds(30), false, CancellationToken.None);

            Assert.Equal(UserAction.Retain, result.UserAction);
            Assert.Equal("renamed", result.NewJobTitle);
            // The log is expected beside the answers file in the temp folder. Finding the job
            // title there shows that the input reached the dialog.
            Assert.Contains("report.pdf", File.ReadAllText(Path.Combine(Path.GetDirectoryName(answers)!, "callenix-popup.log")));
        }
        finally
        {
            // The host is stopped even when an assertion fails, and the using declaration then
            // disposes it.
            await uiCaller.StopAsync();
        }
    }

    [Fact]
    public async Task LegacyLiteRequestBecomesAPopUpAndItsAnswerGoesBackEncrypted()
    {
        var answers = Path.Combine(Path.GetTempPath(), $"lite-answers-{Guid.NewGuid():N}.json");
        File.WriteAllText(answers, """{"Auth": {"UserAction": "Ok", "User": "alice", "Password": "alice-pw", "Domain": "LOCAL"}}""");
        Environment.SetEnvironmentVariable("CALLENIXPOPUP_ANSWERS", answers);

        using var uiCaller = Host.CreateDefaultBuilder()
            .ConfigureServices((context, services) => StartUp.ConfigureServices(context, services))
            .Build();
        await uiCaller.StartAsync();
        try
        {
            var clients = service.Host.Services.GetRequiredService<CalleNix.Domain.Features.PopUps.Hubs.IPopUpClients>();
            // Waits up to about 30 seconds until at least one local user is registered.
            for (var i = 0; i < 60 && clients.GetLocalUsers().Count == 0; i++)
                await Task.Delay(500);

            // The legacy client's request, encrypted with the agent's own legacy keyring.
            var keyring = service.Host.Services.GetRequiredService<CalleNix.Domain.Legacy.Crypto.IKeyringLegacy>();
            var request = System.Text.Json.JsonSerializer.Serialize(new Dictionary<string, string>
            {
                ["function"] = "authentication", ["UserName"] = Environment.UserName, ["PopupExpiration"] = "30000",
                ["doc_name"] = "report.pdf", ["printer_name"] = "office", ["DomainList"] = "LOCAL"
            });
            // The request object is wrapped in a one-element JSON array, encrypted with the
            // keyring, and sent as Base64 text.
            var body = Convert.ToBase64String(keyring.Encrypt(System.Text.Json.JsonSerializer.Serialize(new[] { request })));

            using var http = new HttpClient(new HttpClientHandler { ServerCertificateCustomValidationCallback = (_, _, _, _) => true });
            var response = await http.PostAsync($"https://127.0.0.1:{CalleNix.Domain.Defaults.ServiceDefaults.CalleNixPortHttps}/JalvaTec/torrelioPrint/Agent/LiteCommunication",
                new StringContent(body));
            var encrypted = await response.Content.ReadAsStringAsync();
            // The reply is Base64 of encrypted JSON, so it is decoded and then decrypted with the
            // same keyring.
            var answer = System.Text.Json.Nodes.JsonNode.Parse(keyring.Decrypt(Convert.FromBase64String(encrypted)))!;

            // The reply uses "1" for the Ok action and lower-camel keys, unlike the answers file.
            Assert.Equal("1", answer["UserAction"]!.GetValue<string>());
            Assert.Equal("alice", answer["userName"]!.GetValue<string>());
            Assert.Equal("alice-pw", answer["password"]!.GetValue<string>());

            // A request for a user with no session here reaches no other user's dialog: it is refused.
            request = request.Replace($"\"UserName\":\"{Environment.UserName}\"", "\"UserName\":\"nobody\"");
            body = Convert.ToBase64String(keyring.Encrypt(System.Text.Json.JsonSerializer.Serialize(new[] { request })));
            response = await http.PostAsync($"https://127.0.0.1:{CalleNix.Domain.Defaults.ServiceDefaults.CalleNixPortHttps}/JalvaTec/torrelioPrint/Agent/LiteCommunication",
                new StringContent(body));
            // The refusal is parsed as plain JSON with no decryption, and it carries UserAction
            // "0".
            Assert.Equal("0", System.Text.Json.Nodes.JsonNode.Parse(await response.Content.ReadAsStringAsync())!["UserAction"]!.GetValue<string>());
        }
        finally
        {
            await uiCaller.StopAsync();
        }
    }
}
