/*
 * Enumerates present USB printer and scanner device interfaces through SetupAPI and returns those
 * whose port belongs to a USB printer in the supplied list. For each interface it reads the
 * service property and keeps only usbprint, dot4print, libusb or usbscan devices. It then derives
 * the device's registry keys from its path and builds a port name such as usb001 from the Port
 * Number value. Devices whose port is not the first port of a USB printer are dropped. Each kept
 * device takes the name of the first printer on its port as its queue name.
 */
using CalleNix.Domain.ExternalServices.WinRegistry;
using CalleNix.Domain.Features.UsbMonitor;
using CalleNix.Domain.Models;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using System.Globalization;
using Vanara.PInvoke;
using Microsoft.Extensions.Options;
using CalleNix.Domain.Models.Settings;

namespace CalleNix.Infra.Usb;

public partial class WinUsbPrinterLister : IUsbPrinterLister
{
    private readonly Guid usbGuid;
    private readonly Guid scanGuid;
    private readonly IRegistryHelper registryHelper;
    private readonly IOptionsMonitor<AgentSettings> settings;
    /// <summary>
    /// Registry key of the printer interface class; GetUsbPortInfo swaps in the scanner class GUID
    /// for scanner devices.
    /// </summary>
    private readonly string usbDevicesSubKey = "HKEY_LOCAL_MACHINE\\SYSTEM\\CurrentControlSet\\Control\\DeviceClasses\\{28d78fad-5a12-11d1-ae5b-0000f803a8c2}\\";
    public WinUsbPrinterLister(IRegistryHelper registryHelper, IOptionsMonitor<AgentSettings> settings)
    {
        this.settings = settings;
        this.registryHelper = registryHelper;
        usbGuid = Guid.Parse("{28d78fad-5a12-11d1-ae5b-0000f803a8c2}"); //guid of USB printers
        scanGuid = Guid.Parse("{6bdd1fc6-810f-11d0-bec7-08002be2092f}");
    }

    /// <summary>
    /// Lists all USB printers and USB scanners
    /// </summary>
    public List<ClassDevice> ListUsbPrinters(List<PrinterInfo> allPrinters)
    {
        var monitoredPrinters = GetMonitoredPrinters(allPrinters); //cache all monitored printers before iterating the devices
        // Only each printer's first port counts, and it is lowercased to match the lowercase
        // usbNNN names. A printer with no ports adds an empty string, which matches nothing
        // because blank ports are skipped earlier.
        var monitoredPrintersPorts = monitoredPrinters.Select(p => p.Ports.FirstOrDefault("").ToLower()).ToList();

        Serilog.Log.Debug("USB - Enumerating usb printer devices");
        var usbClassDevices = GetClassDevices(usbGuid, monitoredPrintersPorts);

        Serilog.Log.Debug("USB - Enumerating usb scan devices");
        usbClassDevices.AddRange(GetClassDevices(scanGuid, monitoredPrintersPorts));

        Serilog.Log.Debug("USB - Total usb devices found: {0}", usbClassDevices.Count);
        foreach (var device in usbClassDevices)
        {
            // The match ignores case, and when several printers share a port, the first one in
            // list order names the queue.
            var printers = monitoredPrinters.Where(p => p.Ports.FirstOrDefault("").Equals(device.UsbPort, StringComparison.InvariantCultureIgnoreCase)).ToList();
            if(printers.Count > 0)
            {
                device.QueueName = printers[0].PrinterName;
            }
        }

        if (Serilog.Log.IsEnabled(Serilog.Events.LogEventLevel.Debug))
        {
            // The device list is only serialized when debug logging is on, so the JSON cost is
            // avoided otherwise.
            var debugResult = System.Text.Json.JsonSerializer.Serialize(usbClassDevices, jsonOpts);
            Serilog.Log.Debug("USB - DeviceClasses: {0}", debugResult);
        }

        return usbClassDevices;
    }

    private List<ClassDevice> GetClassDevices(Guid guid, List<string> monitoredPorts)
    {
        var usbClassDevices = new List<ClassDevice>();

        var guidClass = guid;

        // DIGCF_PRESENT limits the set to attached devices, and DIGCF_DEVICEINTERFACE makes the
        // GUID an interface class. The using declaration releases the handle when the method
        // returns.
        using var handle = SetupAPI.SetupDiGetClassDevs(ref guidClass, null, HWND.NULL, SetupAPI.DIGCF.DIGCF_DEVICEINTERFACE | SetupAPI.DIGCF.DIGCF_PRESENT);
        if (handle == null || handle.IsInvalid)
        {
            var lastError = Kernel32.GetLastError();
            Serilog.Log.Error("USB - SetupDiGetClassDevs returned {0}", lastError.FormatMessage());
            return usbClassDevices;
        }

        var deviceInterfaceData = new SetupAPI.SP_DEVICE_INTERFACE_DATA()
        {
            cbSize = (uint)Marshal.SizeOf(typeof(SetupAPI.SP_DEVICE_INTERFACE_DATA))
        };

        uint memberIndex = 0;

        // The loop ends at the first index for which SetupDiEnumDeviceInterfaces returns false.
        while (SetupAPI.SetupDiEnumDeviceInterfaces(handle, IntPtr.Zero, ref guidClass, memberIndex, ref deviceInterfaceData))
        {
            // The index is advanced before the body, so continue and caught exceptions still move
            // on to the next interface instead of retrying the same one.
            memberIndex++;
            try
            {
                string? deviceInterfaceDetailData = null;
                var n = new SetupAPI.SP_DEVINFO_DATA();
                // This call supplies both the device path and the devinfo data that the property
                // lookup below needs.
                if (!SetupAPI.SetupDiGetDeviceInterfaceDetail(handle, ref deviceInterfaceData, ref deviceInterfaceDetailData, ref n))
                {
                    var lastError = Kernel32.GetLastError();
                    Serilog.Log.Error("USB - SetupDiGetDeviceInterfaceDetail returned {0}", lastError.FormatMessage());

                    continue;
                }

                var classDevice = GetDeviceProperties(handle, n);
                if (classDevice == null) continue;

                classDevice.DevicePath = deviceInterfaceDetailData;
                classDevice.UsbPort = GetUsbPortInfo(classDevice);
                if (string.IsNullOrWhiteSpace(classDevice.UsbPort)) continue;

                if (!monitoredPorts.Contains(classDevice.UsbPort))
                {
                    Serilog.Log.Debug("USB - Usb device with port {0} has its monitoration disabled", classDevice.UsbPort);
                    continue;
                }

                usbClassDevices.Add(classDevice);
            }
            catch (Exception ex)
            {
                Serilog.Log.Error("USB - Error processing usb device instance. {0}", ex);
            }
        }
        return usbClassDevices;
    }

    private static ClassDevice? GetDeviceProperties(SetupAPI.SafeHDEVINFO handle, SetupAPI.SP_DEVINFO_DATA devinfo) {

        // https://learn.microsoft.com/en-us/windows-hardware/drivers/install/network-and-device-installation-setupapi
        var n = 2048U;
        var propertyBuffer = Marshal.AllocHGlobal((int)n);

        REG_VALUE_TYPE propertyRegDataType;
        uint requiredSize;

        try
        {
            // The result is not checked; requiredSize alone decides how many bytes are read as
            // text.
            SetupAPI.SetupDiGetDeviceRegistryProperty(handle, devinfo, SetupAPI.SPDRP.SPDRP_SERVICE, out propertyRegDataType, propertyBuffer, n, out requiredSize);
            var serviceName = Marshal.PtrToStringAnsi(propertyBuffer, (int)requiredSize);
            if (string.IsNullOrWhiteSpace(serviceName)) return null;

            // Non-letters are removed and the text is lowercased, so for example "usbprint"
            // followed by a terminating null becomes usbprint before the comparison.
            serviceName = ServiceNameRegex().Replace(serviceName, "").ToLower();
            Serilog.Log.Debug("USB - Service name: {0}", serviceName);
            if (serviceName != "usbprint" && serviceName != "dot4print" && serviceName != "libusb" && serviceName != "usbscan") return null;

            return new ClassDevice { ServiceName = serviceName };
        }
        finally
        {
            Marshal.FreeHGlobal(propertyBuffer);
        }
    }

    private string? GetUsbPortInfo(ClassDevice dev)
    {
        // Backslashes become '#' so the whole path forms a single subkey name under the class key.
        var parsedDevId = dev.DevicePath.Replace("\\", "#", StringComparison.Ordinal);
        var classSubKey = dev.DevicePath.Contains(scanGuid.ToString("B"), StringComparison.OrdinalIgnoreCase)
            ? this.usbDevicesSubKey.Replace(usbGuid.ToString("B"), scanGuid.ToString("B"), StringComparison.OrdinalIgnoreCase)
            : this.usbDevicesSubKey;
        dev.DeviceInstanceRegKey = classSubKey + parsedDevId;

        // The device's Device Parameters key sits under the '#' child of the interface key, and
        // the Port Number and Serial Number values are read from there.
        dev.DeviceRegKey = dev.DeviceInstanceRegKey + "\\#\\Device Parameters";

        var portNumberObject = registryHelper.GetValue(dev.DeviceRegKey, "Port Number", null);
        if (portNumberObject == null)
        {
            return string.Empty;
        }

        // D3 pads to three digits, so Port Number 1 becomes usb001 and 12 becomes usb012.
        var portNumber = (int)portNumberObject;
        return "usb" + portNumber.ToString("D3", CultureInfo.InvariantCulture);
    }

    private List<PrinterInfo> GetMonitoredPrinters(List<PrinterInfo> allPrinters)
    {
        // Only printers flagged as USB are monitored; all others are ignored for device matching.
        return [.. allPrinters.Where(p => p.IsUsb)];
    }

    [GeneratedRegex(@"[^a-zA-Z]")]
    private static partial Regex ServiceNameRegex();

    private static readonly System.Text.Json.JsonSerializerOptions jsonOpts = new()
    {
        WriteIndented = true // Enable pretty-printing
    };
}
