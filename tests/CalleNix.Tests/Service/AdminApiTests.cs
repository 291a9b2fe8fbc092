/*
 * Calls the admin REST API over HTTPS on a running service shared through the RunningService
 * collection, with certificate checks off on every client. The constructor trades the JWT secret
 * file for a bearer token; each test then calls one group of endpoints and checks both the HTTP
 * answer and the JSON files the service writes. Because the service is shared, tests restore what
 * they change, and settings that reload asynchronously are awaited by polling.
 */
using System.Net;
using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text.Json;
using System.Text.Json.Nodes;
using CalleNix.Domain.Commons.Crypto;
using CalleNix.Domain.Commons.Exceptions;
using CalleNix.Domain.Defaults;
using Microsoft.Extensions.DependencyInjection;
using Xunit;
using static CalleNix.Tests.Service.Waiting;

namespace CalleNix.Tests.Service;

/// <summary>
/// The admin API as a client calls it: an Admin token from the JWT secret, then the settings
/// endpoints on the admin port. Needs the Host stand-in and PostgreSQL that .ci/run starts.
/// </summary>
[Collection(nameof(RunningService))]
public class AdminApiTests
{
    /// <summary>
    /// Base URL on the admin port; the same path on the ordinary port is checked to be refused.
    /// </summary>
    private static readonly string Admin = $"https://127.0.0.1:{ServiceDefaults.CalleNixAdminPortHttps}/api/v1/admin";
    private readonly HttpClient client = new(new HttpClientHandler { ServerCertificateCustomValidationCallback = (_, _, _, _) => true });

    private readonly RunningService service;

    public AdminApiTests(RunningService service)
    {
        this.service = service;
        // Trimmed of the file's trailing newline and URI-escaped, since characters such as '+' or
        // '&' would change its meaning in the query string.
        var secret = Uri.EscapeDataString(File.ReadAllText(ServiceDefaults.JwtSecretPath).Trim());
        // Blocks on .Result because a constructor cannot await; the whole response body is used as
        // the token, so the endpoint must answer with the bare token text.
        var token = client.PostAsync($"{Admin}/token?secret={secret}", null).Result.Content.ReadAsStringAsync().Result;
        client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", token);
    }

    /// <summary>
    /// Reads the error code from an ApiErrorResult body; a body that is not such JSON makes this
    /// throw rather than return a code.
    /// </summary>
    internal static async Task<ErrorCodes> ErrorOf(HttpResponseMessage response) =>
        (await response.Content.ReadFromJsonAsync<CalleNix.Domain.Models.ApiErrorResult>())!.Result;

    [Fact]
    public async Task TokenNeedsTheSecretAndTheAdminPort()
    {
        using var anonymous = new HttpClient(new HttpClientHandler { ServerCertificateCustomValidationCallback = (_, _, _, _) => true });
        // A wrong secret gives 400 while a missing token gives 401, so the two failures are told
        // apart.
        Assert.Equal(HttpStatusCode.BadRequest, (await anonymous.PostAsync($"{Admin}/token?secret=wrong", null)).StatusCode);
        Assert.Equal(HttpStatusCode.Unauthorized, (await anonymous.GetAsync($"{Admin}/agent-settings")).StatusCode);
        var otherPort = $"https://127.0.0.1:{ServiceDefaults.CalleNixPortHttps}/api/v1/admin/agent-settings";
        // Uses the authenticated client: even a valid admin token is refused on the regular
        // service port.
        Assert.Equal(HttpStatusCode.Unauthorized, (await client.GetAsync(otherPort)).StatusCode);
    }

    [Fact]
    public async Task AgentSettingIsWrittenAndDeletedButHostAddressStaysAndBadInputIsRefused()
    {
        var set = await client.PostAsJsonAsync($"{Admin}/agent-settings", new { Key = "PopUpExpiration", Value = "45" });
        Assert.Equal(HttpStatusCode.OK, set.StatusCode);
        // The value posted as the string "45" must be stored in the agent settings file as a JSON
        // number.
        Assert.Equal(45, JsonNode.Parse(File.ReadAllText(ServiceDefaults.AgentSettingsJsonPath))!["PopUpExpiration"]!.GetValue<int>());

        var deleted = await client.DeleteAsync($"{Admin}/agent-settings?key=PopUpExpiration");
        Assert.Equal(HttpStatusCode.OK, deleted.StatusCode);
        Assert.Null(JsonNode.Parse(File.ReadAllText(ServiceDefaults.AgentSettingsJsonPath))!["PopUpExpiration"]);

        var hostAddress = await client.DeleteAsync($"{Admin}/agent-settings?key=HostAddress");
        // HostAddress cannot be deleted, and the refusal carries InvalidSettingKey rather than
        // only a status.
        Assert.Equal(ErrorCodes.InvalidSettingKey, await ErrorOf(hostAddress));
        Assert.Equal(HttpStatusCode.BadRequest, (await client.PostAsJsonAsync($"{Admin}/agent-settings", new { Key = "Nope", Value = "1" })).StatusCode);
        // Known keys are type-checked too: EnableProxy takes a boolean, so "maybe" gives 400.
        Assert.Equal(HttpStatusCode.BadRequest, (await client.PostAsJsonAsync($"{Admin}/agent-settings", new { Key = "EnableProxy", Value = "maybe" })).StatusCode);
    }

    [Fact]
    public async Task ToolSettingsAreValidatedBeforeTheyAreWritten()
    {
        var current = await client.GetFromJsonAsync<JsonObject>($"{Admin}/tool-settings");
        // Starts from the current settings so that only this one field is invalid.
        current!["tokenExpirationTime"] = -1;
        var refused = await client.PutAsJsonAsync($"{Admin}/tool-settings", current);
        Assert.Equal(ErrorCodes.InvalidRequestBody, await ErrorOf(refused));

        current["tokenExpirationTime"] = 7;
        Assert.Equal(HttpStatusCode.OK, (await client.PutAsJsonAsync($"{Admin}/tool-settings", current)).StatusCode);
        // The API uses camelCase names while the stored file uses PascalCase, hence the two
        // spellings of the key.
        Assert.Equal(7, JsonNode.Parse(File.ReadAllText(ServiceDefaults.ToolSettingsJsonPath))!["TokenExpirationTime"]!.GetValue<int>());
    }

    [Fact]
    public async Task CertificateIsStoredWithItsPasswordMaskedAndThenRemoved()
    {
        using var key = RSA.Create(2048);
        // A one-day self-signed RSA certificate, exported as a password-protected PFX to a unique
        // temp file.
        var request = new CertificateRequest("CN=agent.test", key, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
        using var cert = request.CreateSelfSigned(DateTimeOffset.Now, DateTimeOffset.Now.AddDays(1));
        var pfx = Path.Combine(Path.GetTempPath(), $"agent-{Guid.NewGuid():N}.pfx");
        File.WriteAllBytes(pfx, cert.Export(X509ContentType.Pfx, "pfxpass"));

        var wrong = await client.PutAsJsonAsync($"{Admin}/cert-settings", new { CertificatePath = pfx, CertificatePassword = "bad" });
        Assert.Equal(ErrorCodes.InvalidSslInvalidPassword, await ErrorOf(wrong));

        Assert.Equal(HttpStatusCode.OK, (await client.PutAsJsonAsync($"{Admin}/cert-settings", new { CertificatePath = pfx, CertificatePassword = "pfxpass" })).StatusCode);
        Assert.Contains(pfx, File.ReadAllText(ServiceDefaults.CertificateSettingsJsonPath));
        Assert.DoesNotContain("pfxpass", File.ReadAllText(ServiceDefaults.CertificateSettingsJsonPath));
        // The settings are reloaded from the file a moment after it is written.
        var shown = await client.GetFromJsonAsync<JsonElement>($"{Admin}/cert-settings");
        // Polls up to 20 times at 250 ms, about five seconds, until the reloaded settings show the
        // new path.
        for (var i = 0; i < 20 && shown.GetProperty("certificatePath").GetString() != pfx; i++)
        {
            await Task.Delay(250);
            shown = await client.GetFromJsonAsync<JsonElement>($"{Admin}/cert-settings");
        }
        Assert.Equal(pfx, shown.GetProperty("certificatePath").GetString());
        // Reading the settings back shows the password masked as three asterisks.
        Assert.Equal("***", shown.GetProperty("certificatePassword").GetString());

        Assert.Equal(HttpStatusCode.OK, (await client.DeleteAsync($"{Admin}/cert-settings")).StatusCode);
        // Deleting the certificate settings removes the whole file.
        Assert.False(File.Exists(ServiceDefaults.CertificateSettingsJsonPath));
    }

    [Fact]
    public async Task DatabaseConnectionIsTestedAndItsPasswordStoredEncrypted()
    {
        var good = new { Host = "127.0.0.1", Port = 5432, Name = "postgres", Username = "postgres", Password = "postgres" };
        Assert.Equal(HttpStatusCode.OK, (await client.PostAsJsonAsync($"{Admin}/database-settings/connection-test", good)).StatusCode);
        // A with-expression on the anonymous type gives the same connection with only the password
        // changed.
        var wrong = await client.PostAsJsonAsync($"{Admin}/database-settings/connection-test", good with { Password = "nope" });
        Assert.Equal(ErrorCodes.DatabaseConnectionTestFailed, await ErrorOf(wrong));

        Assert.Equal(HttpStatusCode.OK, (await client.PutAsJsonAsync($"{Admin}/database-settings", good)).StatusCode);
        var stored = JsonNode.Parse(File.ReadAllText(ServiceDefaults.DatabaseSettingsJsonPath))!;
        Assert.Equal("127.0.0.1", stored["Host"]!.GetValue<string>());
        Assert.NotEqual("postgres", stored["Password"]!.GetValue<string>());

        // Each store is encrypted under a nonce of its own, and what was stored under the nonce file is still read.
        Assert.Equal(HttpStatusCode.OK, (await client.PutAsJsonAsync($"{Admin}/database-settings", good)).StatusCode);
        var storedAgain = JsonNode.Parse(File.ReadAllText(ServiceDefaults.DatabaseSettingsJsonPath))!;
        Assert.NotEqual(stored["Password"]!.GetValue<string>(), storedAgain["Password"]!.GetValue<string>());
        var keyring = service.Host.Services.GetRequiredService<IKeyring>();
        // Builds a value in the fixed-nonce layout by hand: the first 16 bytes take the
        // authentication tag, the rest the ciphertext, which is as long as the plaintext, so 16 +
        // 8 = 24 bytes for "postgres".
        var storedBefore = new byte[16 + "postgres".Length];
        // Locks the key object around this direct Encrypt call so it does not overlap other users
        // of the same object.
        lock (keyring.GetAESKey())
            keyring.GetAESKey().Encrypt(keyring.GetNonce(), "postgres"u8, storedBefore.AsSpan(16), storedBefore.AsSpan(0, 16));
        // Decrypt must read this older layout back to the plain password.
        Assert.Equal("postgres", keyring.Decrypt(storedBefore));

        // The service's one keyring is used by jobs and background services at once.
        Parallel.For(0, 4, _ => { for (var i = 0; i < 5000; i++) Assert.Equal("postgres", keyring.Decrypt(keyring.Encrypt("postgres"))); });
    }

    [Fact]
    public async Task PrintQueuesComeFromCupsAndKeepTheirAccountingSetting()
    {
        var queues = await client.GetFromJsonAsync<JsonArray>($"{Admin}/print-queues");
        Assert.NotEmpty(queues!);
        // Needs CUPS to list at least one queue; the first one's id is used throughout.
        var id = queues![0]!["id"]!.GetValue<string>();

        // A printer sync running meanwhile (started by the service or an earlier test's CupsChange)
        // would write the queue back as it read it, so none runs until accounting is on again.
        await CalleNix.Domain.Features.PrinterMonitoring.Sync.PrinterSyncSemaphore.Semaphore.WaitAsync();
        try
        {
            Assert.Equal(HttpStatusCode.OK, (await client.PatchAsJsonAsync($"{Admin}/print-queues/enable-accounting", new { PrinterId = id, Value = false })).StatusCode);
            queues = await client.GetFromJsonAsync<JsonArray>($"{Admin}/print-queues");
            Assert.False(queues!.First(q => q!["id"]!.GetValue<string>() == id)!["enableAccounting"]!.GetValue<bool>());

            var unknown = await client.PatchAsJsonAsync($"{Admin}/print-queues/enable-accounting", new { PrinterId = "999999", Value = true });
            Assert.Equal(ErrorCodes.PrintQueueNotFound, await ErrorOf(unknown));
        }
        finally
        {
            // Accounting is turned back on before the semaphore is released, so no sync can see or
            // store the disabled state.
            await client.PatchAsJsonAsync($"{Admin}/print-queues/enable-accounting", new { PrinterId = id, Value = true });
            CalleNix.Domain.Features.PrinterMonitoring.Sync.PrinterSyncSemaphore.Semaphore.Release();
        }
    }

    [Fact]
    public async Task ErrorLogHoldsTheErrorsTheServiceLogged()
    {
        // Once started, the agent asks systemctl to start CUPS; with no systemd here the call fails and is logged.
        Assert.True(await Eventually(async () =>
            WebUtility.HtmlDecode(await client.GetStringAsync($"{Admin}/errors")).Contains("systemctl \"start\" \"cups\" failed")));

        using var anonymous = new HttpClient(new HttpClientHandler { ServerCertificateCustomValidationCallback = (_, _, _, _) => true });
        // The error log needs the admin token as well.
        Assert.Equal(HttpStatusCode.Unauthorized, (await anonymous.GetAsync($"{Admin}/errors")).StatusCode);
    }

    [Fact]
    public async Task RetentionGroupsListTheCupsQueues()
    {
        // Polls until the queue named testq is among the retention groups.
        Assert.True(await Eventually(async () =>
            (await client.GetFromJsonAsync<string[]>($"{Admin}/retention-groups"))!.Contains("testq")));
    }

    [Fact]
    public async Task SyncHostPullsTheControlSettingsFromTheHost()
    {
        // Deleting the file first means its presence afterwards can only come from this sync call.
        File.Delete(ServiceDefaults.ControlSettingsPath);
        Assert.Equal(HttpStatusCode.OK, (await client.GetAsync($"{Admin}/sync-host")).StatusCode);
        Assert.True(File.Exists(ServiceDefaults.ControlSettingsPath));
    }
}
