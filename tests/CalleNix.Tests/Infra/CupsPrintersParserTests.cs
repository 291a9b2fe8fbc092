/*
 * Checks two CUPS input readers against fixed input: CupsPrintersParser gets canned lpstat device
 * lines from a fake process caller, and CupsUsbBasicInfoLoader splits a USB queue URI into
 * manufacturer, model and serial.
 */
using CalleNix.Domain.Commons;
using CalleNix.Domain.Features.UsbMonitor;
using CalleNix.Infra.ExternalServices.CUPS;
using CalleNix.Infra.Usb;
using Xunit;

namespace CalleNix.Tests.Infra;

public class CupsPrintersParserTests
{
    /// <summary>
    /// Returns the same text for every call, whatever command and arguments the parser builds.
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
        // Uri.ToString adds a slash for the empty path, hence the trailing "/" in the expected
        // text.
        Assert.Equal("torrelio://192.168.0.20:9100/", printers[0].DeviceUri!.ToString());
        Assert.Equal("usb", printers[1].DeviceUri!.Scheme);
        Assert.StartsWith("toinstall", printers[1].DeviceUri!.Host);
    }

    [Fact]
    public void UsbQueueSerialEndsWhereTheNextUriOptionBegins()
    {
        var loader = new CupsUsbBasicInfoLoader(new UsbPrivateInfoResolver());

        Assert.True(loader.LoadFromUri(new Uri("torrelio://usb/HP/LaserJet%20M404%20series?serial=PHB123&interface=1"), out var manufacturer, out var model, out var serial));
        Assert.Equal(("hp", "laserjet m404", "phb123"), (manufacturer, model, serial));
    }
}
