using System.Diagnostics.CodeAnalysis;
using System.Net;
using System.Runtime.InteropServices;
using CalleNix.Domain.Commons;
using CalleNix.Domain.ExternalServices.WinRegistry;
using CalleNix.Domain.Models;
using Serilog;
using Vanara.PInvoke;

namespace CalleNix.Infra.ExternalServices.WinSpool;

/// <summary>
/// Web Services on Devices address parser
/// </summary>
[ExcludeFromCodeCoverage]
public class WsdPortUtils : IWsdPortUtils
{
    private readonly IRegistryHelper registryHelper;
    private readonly INetworkHelper networkHelper;

    /// <summary>
    /// WSD ports
    /// </summary>
    private const string WsdPortsKey = @"HKEY_LOCAL_MACHINE\SYSTEM\CurrentControlSet\Enum\SWD\PRINTENUM\";

    /// <summary>
    /// The device GUID
    /// </summary>
    private readonly SetupAPI.DEVPROPKEY containerPropKey = new()
    { fmtid = Guid.Parse("{A45C254E-DF1C-4EFD-8020-67D146A850E0}"), pid = 38 };

    /// <summary>
    /// First address
    /// </summary>
    private readonly SetupAPI.DEVPROPKEY address1PropKey = new()
    { fmtid = Guid.Parse("{A35996AB-11CF-4935-8B61-A6761081ECDF}"), pid = 12 };

    /// <summary>
    /// Second address
    /// </summary>
    private readonly SetupAPI.DEVPROPKEY address2PropKey = new()
    { fmtid = Guid.Parse("{656A3BB3-ECC0-43FD-8477-4AE0404A96CD}"), pid = 4102 };

    /// <summary>
    /// Third address
    /// </summary>
    private readonly SetupAPI.DEVPROPKEY address3PropKey = new()
    { fmtid = Guid.Parse("{A45C254E-DF1C-4EFD-8020-67D146A850E0}"), pid = 15 };

    public WsdPortUtils(IRegistryHelper registryHelper, INetworkHelper networkHelper)
    {
        this.registryHelper = registryHelper;
        this.networkHelper = networkHelper;
    }

    /// <summary>
    /// Gets the network address of a WSD port
    /// </summary>
    /// <param name="localPort">The local printer port</param>
    /// <returns>The network address</returns>
    public string GetWsdPortAddress(Vanara.PInvoke.WinSpool.PORT_INFO_2 localPort)
    {
        // The port name is the subkey under WsdPortsKey whose ContainerID value ties the port to
        // its device container.
        var deviceGuid = GetWsdDeviceGuid(localPort.pPortName);

        // Every failure path in this class yields string.Empty rather than null or an exception.
        if (deviceGuid == null) return string.Empty;

        // All present devices of every class are listed, because the match below is made on the
        // container property, not on a device class.
        using var deviceInfo = SetupAPI.SetupDiGetClassDevs(IntPtr.Zero, null, HWND.NULL, SetupAPI.DIGCF.DIGCF_PRESENT | SetupAPI.DIGCF.DIGCF_ALLCLASSES);

        if (deviceInfo.IsNull || deviceInfo.IsInvalid)
        {
            Log.Error("WSD - SetupDiGetClassDevs returned null. Error {0}. Port: {1}", Kernel32.GetLastError(), localPort.pPortName);
            return string.Empty;
        }

        // Any error while reading device properties is logged and turns into an empty address.
        try
        {
            return GetNetworkAddress(deviceInfo, deviceGuid);
        }
        catch (Exception err)
        {
            Log.Error("WSD - Error getting WSD address for the port {0}: {1}", localPort.pPortName, err.Message);
        }
        finally
        {
            deviceInfo.Dispose();
        }

        return string.Empty;
    }

    /// <summary>
    /// Gets the device GUID from its port name
    /// </summary>
    /// <param name="portName">The printer port name</param>
    /// <returns>The device GUID</returns>
    private Guid? GetWsdDeviceGuid(string portName)
    {
        // The helper returns null off Windows or when the key is absent, and string.Empty when the
        // value is absent. The check below covers both.
        var containerId = (string)registryHelper.GetValue(WsdPortsKey + portName, "ContainerID", string.Empty)!;

        if (string.IsNullOrWhiteSpace(containerId))
        {
            Log.Error("WSD - Contained ID returned null. Port: {0}", portName);
            return null;
        }

        // TryParse accepts the GUID with or without braces.
        if (Guid.TryParse(containerId, out var deviceGuid))
        {
            Log.Verbose("WSD - GUID found: {0}", deviceGuid.ToString());
            return deviceGuid;
        }

        Log.Error("WSD - Error parsing GUID {0}. Port: {1}", containerId, portName);
        return null;
    }

    /// <summary>
    /// Gets the address of a WSD device
    /// </summary>
    /// <param name="deviceInfo">Local printers devices set</param>
    /// <param name="deviceGuid">The local printer container guid</param>
    /// <returns>The device network address</returns>
    private string GetNetworkAddress(SetupAPI.SafeHDEVINFO deviceInfo, Guid? deviceGuid)
    {
        if (deviceGuid == null) return string.Empty;

        // SetupDiEnumDeviceInfo fails unless cbSize holds the struct size.
        var deviceData = new SetupAPI.SP_DEVINFO_DATA { cbSize = (uint)Marshal.SizeOf(typeof(SetupAPI.SP_DEVINFO_DATA)) };

        uint index = 0;
        object? value = default;

        // The loop ends when the index passes the last device in the set.
        while (SetupAPI.SetupDiEnumDeviceInfo(deviceInfo, index, ref deviceData))
        {
            // The index advances before any continue, so a skipped device never stalls the loop.
            index++;

            if (!SetupAPI.SetupDiGetDeviceProperty(deviceInfo, ref deviceData, in containerPropKey, out value) || value is not Guid) continue;

            var containerGuid = (Guid)value;

            // Several devices can share one container, so the search goes on when a matching
            // device gives no address.
            if (containerGuid != deviceGuid) continue;

            Log.Verbose("WSD - Container found");

            // Loop through address properties.
            var ipAddress = GetAddressProp(deviceInfo, deviceData);

            if (!string.IsNullOrWhiteSpace(ipAddress)) return ipAddress;
        }

        return string.Empty;
    }

    /// <summary>
    /// Gets the network address
    /// </summary>
    /// <param name="deviceInfo">Local printers devices set</param>
    /// <param name="infoData">Device information set</param>
    /// <returns>The device network address</returns>
    private string GetAddressProp(SetupAPI.SafeHDEVINFO deviceInfo, SetupAPI.SP_DEVINFO_DATA infoData)
    {
        // The keys are tried in this order. The first string that resolves to a non-empty address
        // wins.
        SetupAPI.DEVPROPKEY[] addressPropKeys = new[]
        {
            address1PropKey,
            address2PropKey,
            address3PropKey,
        };

        object? propertyObj = null;

        foreach (var addressProp in addressPropKeys)
        {
            // This local copy exists because the key is passed by ref.
            var addressPropKey = addressProp;
            if (!SetupAPI.SetupDiGetDeviceProperty(deviceInfo, ref infoData, ref addressPropKey, out propertyObj) || propertyObj is not string)
                continue;

            var address = ParseWsdAddress((string)propertyObj);
            // An empty result from the helper moves on to the next key.
            address = networkHelper.GetIPAddress(address);

            if (!string.IsNullOrWhiteSpace(address))
            {
                return address;
            }
        }

        return string.Empty;
    }

    /// <summary>
    /// Parses a WSD formatted URI to host name
    /// </summary>
    /// <param name="address">The WSD address field</param>
    /// <returns>The host name</returns>
    private static string ParseWsdAddress(string address)
    {
        if (string.IsNullOrWhiteSpace(address)) return string.Empty;

        Log.Verbose("WSD - Parsing {0}", address);

        if (Uri.TryCreate(address, UriKind.Absolute, out var uri))
            return uri.Host;

        if (IPAddress.TryParse(address, out var iPAddress))
            return iPAddress?.ToString() ?? string.Empty;

        return string.Empty;
    }
}
