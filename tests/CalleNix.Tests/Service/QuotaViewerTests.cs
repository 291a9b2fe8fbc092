/*
 * Tests the quota viewer's Login and Logoff endpoints over loopback HTTPS. The expected balance is
 * read from the Host releaser's files rather than fixed, and unknown users and session-less
 * logoffs are expected to get 400.
 */
using System.Net;
using System.Net.Http.Json;
using System.Text.Json;
using System.Text.Json.Nodes;
using CalleNix.Domain.Defaults;
using Xunit;

namespace CalleNix.Tests.Service;

/// <summary>
/// The quota viewer's login against the Host stand-in, whose control settings use the file-based
/// quota type.
/// </summary>
[Collection(nameof(RunningService))]
public class QuotaViewerTests
{
    private static readonly string Api = $"https://127.0.0.1:{ServiceDefaults.CalleNixPortHttps}/api/v1/quotaViewer";
    /// <summary>
    /// xUnit builds a new class instance for each test, so each test gets its own client. It
    /// accepts any server certificate.
    /// </summary>
    private readonly HttpClient client = new(new HttpClientHandler { ServerCertificateCustomValidationCallback = (_, _, _, _) => true });

    [Fact]
    public async Task UserLogsInToSeeTheQuotasTheHostKeepsAndLogsOff()
    {
        var login = await client.PostAsJsonAsync($"{Api}/Login", new { Logon = "alice", DomainName = "LOCAL" });
        Assert.Equal(HttpStatusCode.OK, login.StatusCode);
        var result = await login.Content.ReadFromJsonAsync<JsonElement>();
        // The balance the Host stand-in keeps now: other tests' jobs of alice may have been debited.
        var standIn = Path.Combine(RunningService.RepoRoot, "stubs", "HostReleaser");
        var kept = Path.Combine(standIn, "received", "quotas.json");
        // The received quotas.json is a top-level array and takes priority over data.json, whose
        // users sit under "Users".
        var users = File.Exists(kept) ? JsonNode.Parse(File.ReadAllText(kept))!.AsArray()
            : JsonNode.Parse(File.ReadAllText(Path.Combine(standIn, "data.json")))!["Users"]!.AsArray();
        // First throws if alice is missing, which fails the test before the comparison.
        var balance = users.First(u => u!["Logon"]!.GetValue<string>() == "alice")!["Quota"]!["PagesBalance"]!.GetValue<int>();
        Assert.Equal(balance, result.GetProperty("corporate").GetProperty("pagesBalance").GetInt32());
        var sessionId = result.GetProperty("sessionId").GetString();
        Assert.False(string.IsNullOrEmpty(sessionId));

        // Logs off with the session id returned by the login above.
        Assert.Equal(HttpStatusCode.OK, (await client.PostAsync($"{Api}/Logoff?sessionId={sessionId}", null)).StatusCode);
    }

    [Fact]
    public async Task UnknownUserAndLogoffWithoutSessionAreRefused()
    {
        var unknown = await client.PostAsJsonAsync($"{Api}/Login", new { Logon = "nobody", DomainName = "LOCAL" });
        Assert.Equal(HttpStatusCode.BadRequest, unknown.StatusCode);
        Assert.Contains("Unknown user", (await unknown.Content.ReadFromJsonAsync<JsonElement>()).GetProperty("error").GetString());

        // With no sessionId in the query, Logoff answers 400.
        Assert.Equal(HttpStatusCode.BadRequest, (await client.PostAsync($"{Api}/Logoff", null)).StatusCode);
    }
}
