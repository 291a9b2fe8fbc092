/*
 * Fills a USB printer's data with a page counter and a serial number obtained through generic PJL
 * requests, with the registry as a fallback for the serial. LoadInformation adds a counter only
 * when none is present yet, reports a failed counter read to the error monitor, and then always
 * overwrites the serial. The serial is tried from three sources in turn: the PJL config reply, the
 * "Serial Number" value under the device's parameters key, and the tail of the DeviceInstance
 * value. The result depends only on getting a non-blank serial; a failed counter read does not
 * change it.
 */
using CalleNix.Domain.ExternalServices.WinRegistry;
using CalleNix.Domain.Features.UsbMonitor;
using CalleNix.Domain.Models;
using CalleNix.Infra.Native.Inventory;

namespace CalleNix.Infra.Usb;

public class WinUsbGenericInfoLoader : IWinUsbGenericInfoLoader
{
    private readonly IPjlRequest pjlRequest;
    private readonly IRegistryHelper registryHelper;
    private readonly IUsbErrorMonitor usbErrorMonitor;

    public WinUsbGenericInfoLoader(IPjlRequest pjlRequest, IRegistryHelper registryHelper, IUsbErrorMonitor usbErrorMonitor)
    {
        this.pjlRequest = pjlRequest;
        this.registryHelper = registryHelper;
        this.usbErrorMonitor = usbErrorMonitor;
    }

    public bool LoadInformation(ClassDevice device, ref UsbPrinterData usbPrinterData)
    {
        // Without a device path no PJL request can be sent, so the data is left untouched and the
        // call reports failure.
        if (string.IsNullOrEmpty(device.DevicePath)) return false;

        Serilog.Log.Debug("USB - Loading USB data using the generic loader. UsbPort: {0}", device.UsbPort);

        // Counters that are already present are kept, and no page-count request is made.
        if (usbPrinterData.Counters.Count == 0)
        {
            UsbCounter? counter = LoadCounter(device.DevicePath);
            if (counter != null)
            {
                usbPrinterData.Counters.Add(counter);
            }
            else
            {
                usbErrorMonitor.RegisterError();
            }
        }

        usbPrinterData.SerialNumber = LoadSerial(device);

        return !string.IsNullOrWhiteSpace(usbPrinterData.SerialNumber);
    }

    public UsbCounter? LoadCounter(string? devicePath)
    {
        Serilog.Log.Debug("USB - Loading counters using generic PJL commands");
        var infoPageCountValue = pjlRequest.InfoPageCount(devicePath);
        if (string.IsNullOrEmpty(infoPageCountValue)) {
            Serilog.Log.Error("USB - Failed to get counters using generic PJL command");
            return null;
        }

        Serilog.Log.Debug("USB - Generic PJL command returned a page counter with {0} pages", infoPageCountValue);
        // The "s" format gives a sortable local time such as yyyy-MM-ddTHH:mm:ss, and replacing
        // the T yields yyyy-MM-dd HH:mm:ss.
        var timestamp = DateTime.Now.ToString("s", System.Globalization.CultureInfo.InvariantCulture);
        timestamp = timestamp.Replace("T", " ", StringComparison.Ordinal);

        // The single PJL page count is stored as both the total and the black count, and the color
        // count is left empty.
        return new UsbCounter()
        {
            Type = "Pages",
            Number = infoPageCountValue,
            NumberBlack = infoPageCountValue,
            NumberColor = string.Empty,
            DateTimeRead = timestamp,
        };
    }

    private string LoadSerial(ClassDevice device)
    {
        Serilog.Log.Debug("USB - Trying to load SerialNumber using generic PJL command");
        var pjlSerialResponse = pjlRequest.InfoConfig(device.DevicePath);

        if (!string.IsNullOrEmpty(pjlSerialResponse))
        {
            Serilog.Log.Debug("USB - SerialNumber has been loaded using generic PJL Command: {0}", pjlSerialResponse);
            return pjlSerialResponse;
        }

        Serilog.Log.Error("USB - Failed to load SerialNumber using generic PJL command");
        Serilog.Log.Debug("USB - Trying to load SerialNumber using the SerialObject on registry");

        // Second source, read with a null default so that a missing value falls through to the
        // DeviceInstance lookup.
        var serialNumberValue = registryHelper.GetValue(device.DeviceRegKey, "Serial Number", null);

        if (serialNumberValue != null)
        {
            Serilog.Log.Debug("USB - SerialObject loaded successfully. SerialNumber: {0}", (string)serialNumberValue);
            return (string)serialNumberValue;
        }

        Serilog.Log.Error("USB - Failed to load SerialNumber from the \"Serial Number\" registry key");

        return LoadDeviceInstanceSerial(device.DeviceInstanceRegKey); //last resource
    }

    //last resource for when it fails to read SerialNumber
    private string LoadDeviceInstanceSerial(string regKey)
    {
        Serilog.Log.Debug("USB - Trying to find SerialNumber on register key {0}", regKey);
        var serialNumberValue = registryHelper.GetValue(regKey, "DeviceInstance", null);

        //"USB\\VID_04F9&PID_2096\\8UDBH75403" without its 'usb' initial value
        if (serialNumberValue != null)
        {
            var serial = (string)serialNumberValue;
            // After the first four characters are dropped, the first remaining backslash separates
            // the vendor and product part from the instance part, and only the text after it is
            // returned. If there is no backslash, the method ends with an empty string.
            serial = serial[4..];

            var lastIndex = serial.IndexOf('\\', StringComparison.Ordinal);
            if (lastIndex != -1)
            {
                var serialOnly = serial[(lastIndex + 1)..];
                Serilog.Log.Debug("USB - Serial successfully loaded. SerialNumber: {0}", serialOnly);
                return serialOnly;
            }
        }

        Serilog.Log.Error("USB - All attempts of finding the SerialNumber failed");
        return string.Empty;
    }
}
