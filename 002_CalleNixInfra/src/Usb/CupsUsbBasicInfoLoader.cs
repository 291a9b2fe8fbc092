/*
 * Splits a USB printer URI into lowercased manufacturer, model and serial. The host must be "usb",
 * and the last two path segments become manufacturer and model, each mapped through the injected
 * resolver before lowercasing. The serial comes from a "serial=" query value, or is "unknown" when
 * there is none.
 */
using CalleNix.Domain.Features.UsbMonitor;
using System.Text.RegularExpressions;

namespace CalleNix.Infra.Usb;

public partial class CupsUsbBasicInfoLoader : ICupsUsbBasicInfoLoader
{
    private readonly IUsbPrivateInfoResolver usbPrivateInfoResolver;
    private readonly Regex serialRegex = SerialRegex();

    public CupsUsbBasicInfoLoader(IUsbPrivateInfoResolver usbPrivateInfoResolver)
    {
        this.usbPrivateInfoResolver = usbPrivateInfoResolver;
    }

    public bool LoadFromUri(Uri uri, out string manufacturer, out string model, out string serial)
    {
        manufacturer = string.Empty;
        model = string.Empty;
        serial = string.Empty;

        // Rejected URIs return false with all three outputs left empty.
        if (uri == null || !uri.Host.Equals("usb", StringComparison.InvariantCultureIgnoreCase))
        {
            return false;
        }

        try
        {
            // uri: torrelio://usb/Samsung/ProXpress-C3010-LX/
            // uri: torrelio://usb/Samsung/ProXpress-C3010-LX/?serial=x12
            // uri: torrelio://usb/ZEBRA%20ZTC/ZD420-203dpi%20ZPL/
            var path = uri.ToString().ToLower();
            path = path.Replace("torrelio://usb/", ""); // Samsung/ProXpress-C3010-LX/
            var pathPart = path.Split('?')[0];
            // The trailing slash is dropped so the last segment is the model rather than an empty
            // string, e.g. "samsung/proxpress-c3010-lx" splits into exactly two parts.
            if (pathPart.EndsWith('/')) { pathPart = pathPart.Remove(pathPart.Length - 1); } // Samsung/ProXpress-C3010-LX
            List<string> splits = [.. pathPart.Split('/')];
            // Both a manufacturer and a model segment are required.
            if (splits.Count < 2)
            {
                return false;
            }

            model = splits[^1]; // ProXpress-C3010-LX
            model = model.Split('?')[0]; // ZD420-203dpi%20ZPL?serial=268MA15572
            manufacturer = splits[^2]; // Samsung
            manufacturer = usbPrivateInfoResolver.ResolveManufacturer(manufacturer).ToLower();
            model = usbPrivateInfoResolver.ResolveModel(model).ToLower();
            // This matches the whole lowercased string, so "?serial=x12" yields "x12". The value
            // stops at the next '&' and may be empty.
            var serialMatch = serialRegex.Match(path);
            if (serialMatch.Success)
            {
                serial = serialMatch.Groups[1].ToString();
            }
            else
            {
                serial = "unknown";
            }
            return true;
        }
        catch (Exception ex)
        {
            // The outputs may already be partly filled when this path returns false.
            Serilog.Log.Error("Error loading USB info for uri {0}: {1}", uri.ToString(), ex);
        }
        return false;
    }

    [GeneratedRegex("serial=([^&]*)", RegexOptions.IgnoreCase | RegexOptions.ECMAScript, "en-US")]
    private static partial Regex SerialRegex();
}
