using CalleNix.Domain.Commons;
using CalleNix.Infra.ExternalServices.CUPS;
using Xunit;

namespace CalleNix.Tests.Infra;

public class CupsPrintersParserTests
{
    /// <summary>
    /// Returns the same lpstat text for any process and arguments.
    /// </summary>
    private sealed class LpstatOutput(string output) : IUnixProcessCaller
    {
        public string CallProcess(string process, string args) => output;
    }

    [Fact]
    public void AgentQueuesKeepTheirUriAndOtherQueuesGetAnInstallMarker()
    {
        var parser = new CupsPrintersParser(new LpstatOutput(
            "device for office: torrelio://192.168.0.20:9100\n" +
            "device for label: usb://Zebra/ZD420?serial=123\n"));

        var printers = parser.Parse();

        Assert.Equal(["office", "label"], printers.Select(p => p.PrinterName));
        // A queue already on the agent's scheme keeps host and port; Uri adds the trailing slash
        // when printed.
        Assert.Equal("torrelio://192.168.0.20:9100/", printers[0].DeviceUri!.ToString());
        Assert.Equal("usb", printers[1].DeviceUri!.Scheme);
        // Any other queue keeps its scheme, but its host is replaced with one starting with the
        // install marker.
        Assert.StartsWith("toinstall", printers[1].DeviceUri!.Host);
    }
}
