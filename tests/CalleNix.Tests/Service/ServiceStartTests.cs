using System.Net.Http.Json;
using System.Text.Json;
using CalleNix.Domain.Defaults;
using CalleNix.Program;
using Xunit;

namespace CalleNix.Tests.Service;

public class ServiceStartTests
{
    [Fact]
    public async Task StartedServiceAnswersIsPrintServerWithItsAddressAndPlatform()
    {
        // The settings the start command puts in place when absent.
        Directory.CreateDirectory(ServiceDefaults.SettingsFolder);
        foreach (var name in new[] { "tool-settings.json", "settings.json", "about.json" })
        {
            var target = Path.Combine(ServiceDefaults.SettingsFolder, name);
            if (!File.Exists(target))
                File.Copy(Path.Combine(RepoRoot(), "003_CalleNix", "settings", name), target);
        }
        Directory.CreateDirectory(Path.GetDirectoryName(ServiceDefaults.UnixHttpSocketPath)!);

        using var host = AgentProcess.Init([]);
        await host.StartAsync();
        try
        {
            using var client = new HttpClient(new HttpClientHandler { ServerCertificateCustomValidationCallback = (_, _, _, _) => true });
            var answer = await client.GetFromJsonAsync<JsonElement>($"https://127.0.0.1:{ServiceDefaults.CalleNixPortHttps}/api/v1/IsPrintServer");

            Assert.Equal($"https://127.0.0.1:{ServiceDefaults.CalleNixPortHttps}", answer.GetProperty("address").GetString());
            Assert.Equal("LINUX", answer.GetProperty("platformName").GetString());
        }
        finally
        {
            await host.StopAsync();
        }
    }

    private static string RepoRoot()
    {
        var dir = AppContext.BaseDirectory;
        while (!File.Exists(Path.Combine(dir, "CalleNix.sln")))
            dir = Path.GetDirectoryName(dir)!;
        return dir;
    }
}
