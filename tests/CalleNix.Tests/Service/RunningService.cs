using CalleNix.Domain.Defaults;
using CalleNix.Program;
using Microsoft.Extensions.Hosting;
using Xunit;

namespace CalleNix.Tests.Service;

/// <summary>
/// The service as the start command runs it: shipped settings put in place when absent, then the
/// host from AgentProcess.Init, started once for every test of the collection.
/// </summary>
public sealed class RunningService : IAsyncLifetime
{
    public IHost Host { get; private set; } = null!;

    public static string RepoRoot
    {
        get
        {
            var dir = AppContext.BaseDirectory;
            while (!File.Exists(Path.Combine(dir, "CalleNix.sln")))
                dir = Path.GetDirectoryName(dir)!;
            return dir;
        }
    }

    public async Task InitializeAsync()
    {
        Directory.CreateDirectory(ServiceDefaults.SettingsFolder);
        foreach (var name in new[] { "tool-settings.json", "settings.json", "about.json" })
        {
            var target = Path.Combine(ServiceDefaults.SettingsFolder, name);
            if (!File.Exists(target))
                File.Copy(Path.Combine(RepoRoot, "003_CalleNix", "settings", name), target);
        }
        Directory.CreateDirectory(Path.GetDirectoryName(ServiceDefaults.UnixHttpSocketPath)!);

        Host = AgentProcess.Init([]);
        await Host.StartAsync();
    }

    public async Task DisposeAsync()
    {
        await Host.StopAsync();
        Host.Dispose();
    }
}

[CollectionDefinition(nameof(RunningService))]
public class RunningServiceCollection : ICollectionFixture<RunningService>;
