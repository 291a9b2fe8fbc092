/*
 * Checks, against the service started by the RunningService collection, what its Linux background
 * work has done. The checks cover CUPS queues copied into the local SQLite database, edits to the
 * tool settings changing the Serilog level, a printer added with lpadmin reaching the agent's
 * printer cache through its CUPS notifier, and the agent's Unix socket opened to other users.
 * Every check polls with Eventually because the service does this work on its own schedule. Tests
 * that change the machine undo it in finally blocks.
 */
using System.Text.Json.Nodes;
using CalleNix.Domain.Defaults;
using Microsoft.Data.Sqlite;
using Serilog;
using Serilog.Events;
using Xunit;

namespace CalleNix.Tests.Service;

/// <summary>
/// What the Linux hosted services do once the service has started on this machine.
/// </summary>
[Collection(nameof(RunningService))]
public class BackgroundServicesTests(RunningService service)
{
    /// <summary>
    /// Polls up to 60 times, 500 ms apart (about 30 s), then returns one last evaluation, so a
    /// condition that becomes true during the final delay still passes.
    /// </summary>
    private static async Task<bool> Eventually(Func<bool> condition)
    {
        for (var i = 0; i < 60 && !condition(); i++)
            await Task.Delay(500);
        return condition();
    }

    [Fact]
    public async Task CupsQueuesAreSyncedIntoTheMigratedLocalDatabase()
    {
        List<string> Queues()
        {
            // A new read-only connection on every poll, so each check reads the database as it is
            // at that moment.
            using var connection = new SqliteConnection($"Data Source={ServiceDefaults.SqliteDbPath};Mode=ReadOnly");
            connection.Open();
            using var command = new SqliteCommand("SELECT Name FROM PrinterDevices", connection);
            using var reader = command.ExecuteReader();
            var names = new List<string>();
            while (reader.Read()) names.Add(reader.GetString(0));
            return names;
        }

        Assert.True(await Eventually(() => Queues().Contains("testq")));
    }

    [Fact]
    public async Task ToolSettingsChangeIsPickedUpAndTheLogLevelFollows()
    {
        var original = File.ReadAllText(ServiceDefaults.ToolSettingsJsonPath);
        try
        {
            var settings = JsonNode.Parse(original)!;
            // TraceLevel 0 must enable Verbose, and 5 below must leave only Error and above, which
            // shows that the level follows the file in both directions.
            settings["TraceLevel"] = 0;
            File.WriteAllText(ServiceDefaults.ToolSettingsJsonPath, settings.ToJsonString());
            Assert.True(await Eventually(() => Log.IsEnabled(LogEventLevel.Verbose)));

            settings["TraceLevel"] = 5;
            File.WriteAllText(ServiceDefaults.ToolSettingsJsonPath, settings.ToJsonString());
            Assert.True(await Eventually(() => !Log.IsEnabled(LogEventLevel.Information) && Log.IsEnabled(LogEventLevel.Error)));
        }
        finally
        {
            // Restores the original text so later tests run at the configured level.
            File.WriteAllText(ServiceDefaults.ToolSettingsJsonPath, original);
        }
    }

    [Fact]
    public async Task PrinterAddedInCupsReachesTheAgentThroughItsRegisteredNotifier()
    {
        static string Run(string program, string args)
        {
            using var process = System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(program, args) { RedirectStandardOutput = true, RedirectStandardError = true })!;
            var output = process.StandardOutput.ReadToEnd() + process.StandardError.ReadToEnd();
            process.WaitForExit();
            return output;
        }

        // The printer is added only once the agent's notifier appears in the notifier list,
        // because the cache must be reached through that notifier.
        Assert.True(await Eventually(() => Run(ServiceDefaults.TorrelioIppTools, "list-notifiers").Contains("torrelio-notifier://agent")));
        var cache = (CalleNix.Domain.Features.PrinterMonitoring.IPrintersCache)service.Host.Services.GetService(typeof(CalleNix.Domain.Features.PrinterMonitoring.IPrintersCache))!;
        try
        {
            Run("lpadmin", "-p notifyq -E -v socket://127.0.0.1:9100");
            Assert.True(await Eventually(() => cache.GetAllCacheByName().ContainsKey("notifyq")));
        }
        finally
        {
            Run("lpadmin", "-x notifyq");
        }
    }

    [Fact]
    public async Task AgentSocketIsOpenedToTheCupsBackend()
    {
        // Both the other-read and the other-write bits must be set, so a process running as any
        // user can connect to the socket.
        const UnixFileMode others = UnixFileMode.OtherRead | UnixFileMode.OtherWrite;
        Assert.True(await Eventually(() => File.Exists(ServiceDefaults.UnixHttpSocketPath)
            && (File.GetUnixFileMode(ServiceDefaults.UnixHttpSocketPath) & others) == others));
    }
}
