/*
 * Checks that the started service answers IsPrintServer on loopback HTTPS with its own address and
 * the LINUX platform.
 */
using System.Net.Http.Json;
using System.Text.Json;
using CalleNix.Domain.Defaults;
using Xunit;

namespace CalleNix.Tests.Service;

[Collection(nameof(RunningService))]
public class ServiceStartTests
{
    [Fact]
    public async Task StartedServiceAnswersIsPrintServerWithItsAddressAndPlatform()
    {
        using var client = new HttpClient(new HttpClientHandler { ServerCertificateCustomValidationCallback = (_, _, _, _) => true });
        var answer = await client.GetFromJsonAsync<JsonElement>($"https://127.0.0.1:{ServiceDefaults.CalleNixPortHttps}/api/v1/IsPrintServer");

        // The address comes back without a trailing slash.
        Assert.Equal($"https://127.0.0.1:{ServiceDefaults.CalleNixPortHttps}", answer.GetProperty("address").GetString());
        Assert.Equal("LINUX", answer.GetProperty("platformName").GetString());
    }
}
