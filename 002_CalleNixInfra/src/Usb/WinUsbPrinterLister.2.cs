/*
 * Finds present USB printer and scanner device interfaces through SetupAPI and turns each one into
 * a ClassDevice with a service name, device path, registry keys and a usbNNN port name.
 * ListUsbPrinters enumerates the printer interface class, then the scan class, and joins the
 * results; it dumps them as JSON when debug logging is on. For each interface, GetDeviceProperties
 * filters by driver service. GetUsbPortInfo then derives the registry keys from the path and reads
 * the port number. Devices with no matching service, path or port are skipped.
 */
using CalleNix.Domain.ExternalServices.WinRegistry;
using CalleNix.Domain.Features.UsbMonitor;
using CalleNix.Domain.Models;
using CalleNix.Domain.Models.Settings;
using Microsoft.Extensions.Options;
using Serilog;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Runtime.InteropServices;
using System.Text.Json;
using System.Text.RegularExpressions;
using Vanara.PInvoke;
using static Vanara.PInvoke.SetupAPI;

namespace CalleNix.Infra.Usb;

public partial class WinUsbPrinterLister : IUsbPrinterLister
{
    private readonly Guid usbGuid;
    private readonly Guid scanGuid;
    private readonly IRegistryHelper registryHelper;
    /// <summary>
    /// Registry root for the printer interface class. GetUsbPortInfo swaps in the scan class GUID
    /// for scanner paths and appends the escaped device path.
    /// </summary>
    private readonly string usbDevicesSubKey = @"HKEY_LOCAL_MACHINE\SYSTEM\CurrentControlSet\Control\DeviceClasses\{28d78fad-5a12-11d1-ae5b-0000f803a8c2}\";
    private static readonly JsonSerializerOptions jsonOpts = new() { WriteIndented = true };

    public WinUsbPrinterLister(IRegistryHelper registryHelper, IOptionsMonitor<AgentSettings> settings)
    {
        this.registryHelper = registryHelper;
        usbGuid = Guid.Parse("{28d78fad-5a12-11d1-ae5b-0000f803a8c2}");
        scanGuid = Guid.Parse("{6bdd1fc6-810f-11d0-bec7-08002be2092f}");
    }

    public List<ClassDevice> ListUsbPrinters()
    {
        Log.Debug("USB - Enumerating usb printer devices");
        var usbPrinterList = GetClassDevices(usbGuid);
        Log.Debug("USB - Enumerating usb scan devices");
        usbPrinterList.AddRange(GetClassDevices(scanGuid));

        Log.Debug("USB - Total usb devices found: {0}", usbPrinterList.Count);

        if (Log.IsEnabled(Serilog.Events.LogEventLevel.Debug))
        {
            var jsonList = JsonSerializer.Serialize(usbPrinterList, jsonOpts);
            Log.Debug("USB - DeviceClasses: {0}", jsonList);
        }

        return usbPrinterList;
    }

    private List<ClassDevice> GetClassDevices(Guid guid)
    {
        var usbList = new List<ClassDevice>();
        // DIGCF_PRESENT limits the set to attached devices, and DIGCF_DEVICEINTERFACE treats the
        // GUID as an interface class. The using releases the set when enumeration ends.
        using var handle = SetupDiGetClassDevs(guid, null, HWND.NULL, DIGCF.DIGCF_PRESENT | DIGCF.DIGCF_DEVICEINTERFACE);
        if (handle == null || handle.IsInvalid)
        {
            var error = Kernel32.GetLastError();
            Log.Error("USB - SetupDiGetClassDevs returned {0}", error.FormatMessage());

            return usbList;
        }

        var interfaceData = new SP_DEVICE_INTERFACE_DATA();
        // SetupAPI requires cbSize to hold the struct size before the enumeration call fills the
        // struct.
        interfaceData.cbSize = (uint)Marshal.SizeOf(interfaceData);

        uint index = 0;
        // Enumeration stops at the first index for which the call returns false.
        while (SetupDiEnumDeviceInterfaces(handle, IntPtr.Zero, ref guid, index, ref interfaceData))
        {
            // Incremented before the try so that a continue or an exception on one device still
            // moves on to the next index.
            index++;
            try
            {
                if (!SetupDiGetDeviceInterfaceDetail(handle, ref interfaceData, out var devicePath,
                        out var deviceInterfaceData))
                {
                    var error = Kernel32.GetLastError();
                    Log.Error("USB - SetupDiGetDeviceInterfaceDetail returned {0}", error.FormatMessage());

                    continue;
                }

                var dev = GetDeviceProperties(handle, deviceInterfaceData);

                if (dev == null)
                    continue;

                dev.DevicePath = devicePath;
                dev.UsbPort = GetUsbPortInfo(dev);
                if (string.IsNullOrWhiteSpace(dev.UsbPort) || string.IsNullOrWhiteSpace(dev.DevicePath))
                {
                    //Ignore devices without any port name.
                    continue;
                }

                usbList.Add(dev);
            }
            catch (Exception exception)
            {
                // A failing device is logged and skipped without ending the enumeration.
                Log.Error(exception, "USB - Error processing usb device instance");
            }
        }

        return usbList;
    }

    private static ClassDevice GetDeviceProperties(SafeHDEVINFO handle, SP_DEVINFO_DATA devinfo)
    {
        // A fixed 2048-byte buffer receives the service name and is freed in finally on every
        // path.
        var value = Marshal.AllocHGlobal(2048);
        REG_VALUE_TYPE pulRegDataType;
        uint pulRegDataSize;
        try
        {
            SetupDiGetDeviceRegistryProperty(handle, ref devinfo, SPDRP.SPDRP_SERVICE, out pulRegDataType, value, 2048u, out pulRegDataSize);
            var propertyValue = Marshal.PtrToStringAnsi(value, (int)pulRegDataSize);

            if (string.IsNullOrWhiteSpace(propertyValue))
                return null;

            // Stripping every non-letter and lowering the case removes trailing nulls and similar
            // characters, so "UsbPrint\0" becomes "usbprint" before the comparison.
            propertyValue = ServiceNameRegex().Replace(propertyValue, "").ToLower();
            Log.Debug("USB - Service name: {0}", propertyValue);
            // Only these four service names are accepted; any other driver yields null and the
            // device is skipped.
            if (propertyValue != "usbprint" && propertyValue != "dot4print"
                && propertyValue != "libusb" && propertyValue != "usbscan")
            {
                return null;
            }

            var newDevice = new ClassDevice();
            newDevice.ServiceName = propertyValue;

            return newDevice;
        }
        finally
        {
            Marshal.FreeHGlobal(value);
        }
    }

    private string GetUsbPortInfo(ClassDevice dev)
    {
        // Backslashes become # to form the registry subkey name. For example,
        // \\?\USB#VID_1&PID_2#SN#{guid} becomes ##?#USB#VID_1&PID_2#SN#{guid}.
        string path = dev.DevicePath.Replace(@"\", "#", StringComparison.Ordinal);
        // A path containing the scan class GUID, matched in any case, points at that class's
        // DeviceClasses key instead of the printer one.
        string classSubKey = dev.DevicePath.Contains(scanGuid.ToString(), StringComparison.OrdinalIgnoreCase)
            ? usbDevicesSubKey.Replace(usbGuid.ToString("B"), scanGuid.ToString("B"), StringComparison.OrdinalIgnoreCase)
            : usbDevicesSubKey;
        dev.DeviceInstanceRegKey = classSubKey + path;
        dev.DeviceRegKey = dev.DeviceInstanceRegKey + @"\#\Device Parameters";

        var registryValue = registryHelper.GetValue(dev.DeviceRegKey, "Port Number", null);
        if (registryValue == null)
        {
            return string.Empty;
        }

        // The value is cast to int, so a DWORD is expected. Port 5 becomes "usb005", zero-padded
        // to three digits.
        int portNumber = (int)registryValue;
        return "usb" + portNumber.ToString("D3", CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// Matches any single character that is not an ASCII letter.
    /// </summary>
    [GeneratedRegex(@"[^a-zA-Z]")]
    private static partial Regex ServiceNameRegex();
}
