/*
 * Parses a USB printer URI into manufacturer, model and serial, returning false when the URI is
 * null, its host isn't "usb", or parsing throws. The last two path segments are passed through the
 * injected resolver and lowercased, and the serial comes from a "serial=" query value.
 */
using CalleNix.Domain.Defaults;
using CalleNix.Domain.Features.UsbMonitor;
using Serilog;
using System;
using System.Linq;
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
        manufacturer = null;
        model = null;
        serial = null;

        if (uri == null || !uri.Host.Equals("usb", StringComparison.InvariantCultureIgnoreCase))
        {
            return false;
        }

        try
        {
            // Lowercasing the whole string here also makes the extracted serial lowercase.
            var uriStr = uri.ToString().ToLower();
            uriStr = uriStr.Replace(ServiceDefaults.TorrelioBackendScheme + "://usb/", "");

            // Dropping the query and one trailing slash makes "hp/laserjet/?serial=ab1" become
            // "hp/laserjet", so manufacturer is "hp" and model "laserjet".
            var uriPath = uriStr.Split('?')[0];
            if (uriPath.EndsWith('/'))
            {
                uriPath = uriPath.Remove(uriPath.Length - 1);
            }

            var uriParts = uriPath.Split('/').ToList();
            if (uriParts.Count < 2)
            {
                return false;
            }

            model = uriParts[^1];
            model = model.Split('?')[0];

            manufacturer = uriParts[^2];
            manufacturer = usbPrivateInfoResolver.ResolveManufacturer(manufacturer).ToLower();
            model = usbPrivateInfoResolver.ResolveModel(model).ToLower();

            // The capture stops at the next '&', so "serial=ab1&x=2" yields "ab1".
            var serialMatch = serialRegex.Match(uriStr);
            if (serialMatch.Success)
            {
                serial = serialMatch.Groups[1].ToString();
            }
            else
            {
                // A missing serial still counts as success.
                serial = "unknown";
            }

            return true;
        }
        catch (Exception e)
        {
            // Outputs assigned before the exception keep their values although false is returned.
            Log.Error(e, "Error loading USB info for uri {0}", uri.ToString());
        }

        return false;
    }

    [GeneratedRegex("serial=([^&]*)", RegexOptions.ECMAScript | RegexOptions.IgnoreCase, "en-US")]
    private static partial Regex SerialRegex();
}
