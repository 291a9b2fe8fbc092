/*
 * Collects a USB printer's page counter and serial number through generic PJL requests; the
 * private info loader calls it as a fallback. LoadInformation adds a counter only when none is
 * present, and it records an error with the monitor when PJL gives no count. It then sets the
 * serial. The serial search tries the PJL config reply first, then the "Serial Number" registry
 * value under the device key, then the tail of the DeviceInstance value. When every source fails,
 * it logs and gives an empty string. LoadInformation returns true only when a non-blank serial was
 * found.
 */
using CalleNix.Domain.Commons.Exceptions;
using CalleNix.Domain.ExternalServices.WinRegistry;
using CalleNix.Domain.Features.UsbMonitor;
using CalleNix.Domain.Models;
using CalleNix.Infra.Native.Inventory;
using Serilog;
using System;
using System.Globalization;

namespace CalleNix.Infra.Usb;

public class WinUsbGenericInfoLoader : IWinUsbGenericInfoLoader
{
    private readonly IPjlRequest pjlRequest;
    private readonly IRegistryHelper registryHelper;
    private readonly IUsbErrorMonitor usbErrorMonitor;

    public WinUsbGenericInfoLoader(IPjlRequest pjlRequest, IRegistryHelper registryHelper,
        IUsbErrorMonitor usbErrorMonitor)
    {
        this.pjlRequest = pjlRequest;
        this.registryHelper = registryHelper;
        this.usbErrorMonitor = usbErrorMonitor;
    }

    public bool LoadInformation(ClassDevice device, ref UsbPrinterData usbPrinterData)
    {
        // Without a device path no PJL request can be sent, so the data is left untouched and
        // false is returned.
        if (string.IsNullOrEmpty(device.DevicePath))
            return false;

        Log.Debug("USB - Loading USB data using the generic loader. UsbPort: {0}", device.UsbPort);


        // Counters already set by an earlier loader are kept; only an empty list receives the
        // generic page counter.
        if (usbPrinterData.Counters.Count == 0)
        {
            var counter = LoadCounter(device.DevicePath);
            if (counter != null)
                usbPrinterData.Counters.Add(counter);
            else
                usbErrorMonitor.RegisterError();
        }

        // The serial is overwritten even if one was already set, and an empty result here makes
        // the method return false.
        usbPrinterData.SerialNumber = LoadSerial(device);

        return !string.IsNullOrWhiteSpace(usbPrinterData.SerialNumber);
    }

    /// <summary>
    /// Sends the PJL page count request and wraps the reply string in a "Pages" counter that counts
    /// every page as black and leaves color empty. It returns null on an empty reply or on any
    /// exception.
    /// </summary>
    public UsbCounter LoadCounter(string devicePath)
    {
        try
        {
            Log.Debug("USB - Loading counters using generic PJL commands");
            var pages = pjlRequest.InfoPageCount(devicePath);
            if (string.IsNullOrEmpty(pages))
            {
                Log.Error("USB - Failed to get counters using generic PJL command");
                return null;
            }

            Log.Debug("USB - Generic PJL command returned a page counter with {0} pages", pages);

            // The invariant sortable format with its T separator swapped for a space gives a local
            // timestamp shaped like yyyy-MM-dd HH:mm:ss.
            var time = DateTime.Now.ToString("s", CultureInfo.InvariantCulture);
            time = time.Replace("T", " ", StringComparison.Ordinal);
            return new UsbCounter
            {
                Type = "Pages",
                Number = pages,
                NumberBlack = pages,
                NumberColor = string.Empty,
                DateTimeRead = time
            };
        }
        catch (Exception exception)
        {
            Log.Error(exception, "Failed to load counter with generic USB collector");
        }

        return null;
    }

    private string LoadSerial(ClassDevice device)
    {
        try
        {
            Log.Debug("USB - Trying to load SerialNumber using generic PJL command");
            var serial = pjlRequest.InfoConfig(device.DevicePath);
            if (!string.IsNullOrWhiteSpace(serial))
            {
                Log.Debug("USB - SerialNumber has been loaded using generic PJL Command: {0}", serial);
                return serial;
            }

            Log.Error("USB - Failed to load SerialNumber using generic PJL command");

            Log.Debug("USB - Trying to load SerialNumber using the SerialObject on registry");
            // A null default makes a missing value come back as null. A non-string value would
            // make the cast throw, and the catch turns that into an empty serial.
            var registryValue = registryHelper.GetValue(device.DeviceRegKey, "Serial Number", null);
            if (registryValue != null)
            {
                Log.Debug("USB - SerialObject loaded successfully. SerialNumber: {0}", (string)registryValue);
                return (string)registryValue;
            }

            Log.Error("USB - Failed to load SerialNumber from the \"Serial Number\" registry key");

            return LoadDeviceInstanceSerial(device.DeviceInstanceRegKey);
        }
        catch (Exception exception)
        {
            Log.Error(exception, "Failed to load serial number with generic USB collector");
        }

        return string.Empty;
    }

    /// <summary>
    /// Drops the first four characters of DeviceInstance and keeps the text after the next
    /// backslash. For example, USB\VID_1&amp;PID_2\ABC123 becomes VID_1&amp;PID_2\ABC123 and then
    /// ABC123. A value shorter than four characters throws inside LoadSerial's try, which returns
    /// an empty string.
    /// </summary>
    private string LoadDeviceInstanceSerial(string regKey)
    {
        Log.Debug("USB - Trying to find SerialNumber on register key {0}", regKey);
        var registryValue = registryHelper.GetValue(regKey, "DeviceInstance", null);
        if (registryValue != null)
        {
            var serial = (string)registryValue;
            serial = serial.Substring(4);
            var count = serial.IndexOf('\\', StringComparison.Ordinal);
            if (count != -1)
            {
                var serialTmp = serial.Substring(count + 1);
                Log.Debug("USB - Serial successfully loaded. SerialNumber: {0}", serialTmp);
                return serialTmp;
            }
        }

        Log.Error("USB - All attempts of finding the SerialNumber failed");

        return string.Empty;
    }
}
