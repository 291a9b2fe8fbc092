/*
 * Checks that AgentSettingsService refuses to delete HostAddress but removes any other key from
 * its JSON settings file. The service gets an in-memory IFile and a fixed IOptionsMonitor, so
 * whatever it writes ends up in SettingsFile.Contents, which the test then parses to see which
 * keys are left.
 */
using System.Text;
using CalleNix.Application.Services.Settings;
using CalleNix.Domain.Commons;
using CalleNix.Domain.Commons.Exceptions;
using CalleNix.Domain.Models.Settings;
using Microsoft.Extensions.Options;
using Newtonsoft.Json.Linq;
using Xunit;

namespace CalleNix.Tests.Application;

public class AgentSettingsServiceTests
{
    /// <summary>
    /// In-memory IFile: every read returns Contents whatever the path, and every write replaces it,
    /// so a read after a write sees the new text. Bytes are converted as UTF-8 in both directions.
    /// </summary>
    private sealed class SettingsFile(string contents) : IFile
    {
        public string Contents { get; private set; } = contents;
        public string ReadAllText(string path) => Contents;
        public string ReadAllText(string path, Encoding encoding) => Contents;
        public byte[] ReadAllBytes(string path) => Encoding.UTF8.GetBytes(Contents);
        public void WriteAllText(string path, string contents) => Contents = contents;
        public void WriteAllText(string path, string contents, Encoding encoding) => Contents = contents;
        public void WriteAllBytes(string path, byte[] bytes) => Contents = Encoding.UTF8.GetString(bytes);
        public string GetChecksum(string path) => string.Empty;
    }

    /// <summary>
    /// Always returns the one AgentSettings it was built with; OnChange registers nothing, so no
    /// change notification ever reaches the service.
    /// </summary>
    private sealed class Settings(AgentSettings value) : IOptionsMonitor<AgentSettings>
    {
        public AgentSettings CurrentValue => value;
        public AgentSettings Get(string? name) => value;
        public IDisposable? OnChange(Action<AgentSettings, string?> listener) => null;
    }

    [Fact]
    public async Task HostAddressCannotBeDeletedButAnotherKeyIsRemovedFromTheFile()
    {
        var file = new SettingsFile("""{ "HostAddress": "https://127.0.0.1:56569", "PopUpExpiration": 30 }""");
        var service = new AgentSettingsService(new Settings(new AgentSettings()), file);

        // The refusal comes back as a failed result carrying ErrorCodes.InvalidSettingKey, not as
        // an exception.
        var refused = await service.DeleteSetting(nameof(AgentSettings.HostAddress), CancellationToken.None);
        Assert.True(refused.IsFailed);
        Assert.Equal(ErrorCodes.InvalidSettingKey, refused.GetError());

        var deleted = await service.DeleteSetting("PopUpExpiration", CancellationToken.None);
        Assert.True(deleted.IsSuccess);
        // Parses the text the service wrote back: the deleted key must be gone, and HostAddress,
        // refused above, must still be there.
        var written = JObject.Parse(file.Contents);
        Assert.False(written.ContainsKey("PopUpExpiration"));
        Assert.True(written.ContainsKey("HostAddress"));
    }
}
