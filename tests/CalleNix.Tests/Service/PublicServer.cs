using System.Diagnostics;
using System.Net.Http.Headers;
using System.Net.Http.Json;
using CalleNix.Domain.Defaults;
using Npgsql;
using Xunit;

namespace CalleNix.Tests.Service;

/// <summary>
/// The public print server that tests/public-server.sh runs in its own network namespace (.ci/run
/// brings it up before the tests): a second agent made a public server through its admin API. The
/// tests reach it at its veth address only.
/// </summary>
public static class PublicServer
{
    public const string Address = "10.200.16.2";
    public static readonly string PublicAddress = $"https://{Address}:{ServiceDefaults.CalleNixPublicPortHttps}/";
    public const string PrinterOutput = "/var/lib/callenix-public-server/testq.out";
    private static readonly string AdminApi = $"https://{Address}:{ServiceDefaults.CalleNixAdminPortHttps}/api/v1/";

    public static HttpClient Client(string? bearer = null, string? baseAddress = null)
    {
        var client = new HttpClient(new HttpClientHandler { ServerCertificateCustomValidationCallback = (_, _, _, _) => true })
            { BaseAddress = new Uri(baseAddress ?? $"{PublicAddress}api/v1/virtual-queues/") };
        if (bearer != null)
            client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", bearer);
        return client;
    }

    /// <summary>An Admin token of the public server, which gives it only to its own machine: the script asks in the namespace.</summary>
    public static HttpClient Admin()
    {
        using var process = Process.Start(new ProcessStartInfo("bash", $"{RunningService.RepoRoot}/tests/public-server.sh token")
            { RedirectStandardOutput = true, RedirectStandardError = true })!;
        var token = process.StandardOutput.ReadToEnd();
        process.WaitForExit();
        Assert.True(process.ExitCode == 0 && token.Length > 0, "the public server is not up: run tests/public-server.sh up (.ci/run does)");
        return Client(token, AdminApi);
    }

    /// <summary>The lines curl writes when run with these arguments on the public server's own machine.</summary>
    public static string[] CurlOnServerMachine(IEnumerable<string> args)
    {
        var start = new ProcessStartInfo("bash") { RedirectStandardOutput = true, RedirectStandardError = true };
        foreach (var arg in new[] { $"{RunningService.RepoRoot}/tests/public-server.sh", "curl" }.Concat(args))
            start.ArgumentList.Add(arg);
        using var process = Process.Start(start)!;
        var output = process.StandardOutput.ReadToEnd();
        process.WaitForExit();
        return output.Split('\n', StringSplitOptions.RemoveEmptyEntries);
    }

    public static async Task<Guid> CreateVirtualQueue(HttpClient admin, string name)
    {
        var created = await admin.PostAsJsonAsync("virtual-queues", new { VirtualQueueName = name, RealQueueName = "testq" });
        created.EnsureSuccessStatusCode();
        return Guid.Parse(await created.Content.ReadAsStringAsync());
    }

    public static async Task<string> QueueToken(HttpClient admin, Guid virtualQueueId)
    {
        var body = new { VirtualQueueId = virtualQueueId, CreateNewIfExpired = true, CreateNewIfDeleted = true };
        var answer = await (await admin.PostAsJsonAsync("virtual-queues/tokens", body)).Content.ReadFromJsonAsync<System.Text.Json.JsonElement>();
        return answer.GetProperty("value").GetString()!;
    }

    public static Task<HttpResponseMessage> Send(HttpClient client, HttpMethod method, string url, object body) =>
        client.SendAsync(new HttpRequestMessage(method, url) { Content = JsonContent.Create(body) });

    /// <summary>A station's upload to POST virtual-queues/print, as VirtualQueuesStep sends it.</summary>
    public static Task<HttpResponseMessage> Print(HttpClient station, byte[] pdf, string driver = "Driverless CUPS Printing")
    {
        var query = $"print?UserName=bob&DomainName=LOCAL&HostName=station&DriverName={Uri.EscapeDataString(driver)}"
            + "&JobTitle=report&OperationalSystem=Linux&AgentVersion=1.0.0&Duplex=false&Copies=1";
        var form = new MultipartFormDataContent { { new ByteArrayContent(pdf), "file", "report.pdf" } };
        return station.PostAsync(query, form);
    }

    /// <summary>Whether a line of the public server's service log holds all these parts.</summary>
    public static bool LogHas(params string[] parts) =>
        Directory.GetFiles("/var/lib/callenix-public-server/log-torrelio", "server-*.log", SearchOption.AllDirectories)
            .SelectMany(f =>
            {
                using var reader = new StreamReader(new FileStream(f, FileMode.Open, FileAccess.Read, FileShare.ReadWrite));
                return reader.ReadToEnd().Split('\n');
            })
            .Any(line => parts.All(line.Contains));

    public static long OutputSize() => File.Exists(PrinterOutput) ? new FileInfo(PrinterOutput).Length : 0;

    /// <summary>The public server's database, reached at the namespace's address.</summary>
    public static async Task<object?> Scalar(string sql, Guid id)
    {
        await using var connection = new NpgsqlConnection($"Host={Address};Username=postgres;Password=postgres;Database=postgres");
        await connection.OpenAsync();
        await using var command = new NpgsqlCommand(sql, connection) { Parameters = { new("id", id) } };
        return await command.ExecuteScalarAsync();
    }
}
