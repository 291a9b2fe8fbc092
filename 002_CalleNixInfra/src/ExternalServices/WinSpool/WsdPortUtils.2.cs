/*
 * Finds the network address behind a WSD printer port. The port name selects a registry key whose
 * ContainerID value is parsed as a GUID. SetupAPI then lists every present device, and the first
 * device whose container property equals that GUID and yields a usable address supplies the
 * result. That address comes from three device properties tried in order, each reduced to a host
 * and passed through the network helper. Every failure path returns an empty string instead of
 * throwing.
 */
using CalleNix.Domain.Commons;
using CalleNix.Domain.ExternalServices.WinRegistry;
using Vanara.PInvoke;
using System.Diagnostics.CodeAnalysis;
using System.Net;
using System.Runtime.InteropServices;
using static Vanara.PInvoke.SetupAPI;
using static Vanara.PInvoke.WinSpool;

namespace CalleNix.Infra.ExternalServices.WinSpool;

[ExcludeFromCodeCoverage]
public class WsdPortUtils : IWsdPortUtils
{
    private readonly IRegistryHelper registryHelper;
    private readonly INetworkHelper networkHelper;
    /// <summary>
    /// The trailing backslash lets the port name be appended directly to form that port's key.
    /// </summary>
    private const string WsdPortsKey = @"HKEY_LOCAL_MACHINE\SYSTEM\CurrentControlSet\Enum\SWD\PRINTENUM\";
    //{A45C254E-DF1C-4EFD-8020-67D146A850E0},38 - Contained ID
    private readonly DEVPROPKEY containerPropKey = new DEVPROPKEY
    {
        fmtid = Guid.Parse("{A45C254E-DF1C-4EFD-8020-67D146A850E0}"),
        pid = 38
    };
    //{A35996AB-11CF-4935-8B61-A6761081ECDF},12 - Address
    private readonly DEVPROPKEY address1PropKey = new DEVPROPKEY
    {
        fmtid = Guid.Parse("{A35996AB-11CF-4935-8B61-A6761081ECDF}"),
        pid = 12
    };
    //{656A3BB3-ECC0-43FD-8477-4AE0404A96CD},4102 - Policy Path
    private readonly DEVPROPKEY address2PropKey = new DEVPROPKEY
    {
        fmtid = Guid.Parse("{656A3BB3-ECC0-43FD-8477-4AE0404A96CD}"),
        pid = 4102
    };
    //{A45C254E-DF1C-4EFD-8020-67D146A850E0},15 - Print Support IP Address
    private readonly DEVPROPKEY address3PropKey = new DEVPROPKEY
    {
        fmtid = Guid.Parse("{A45C254E-DF1C-4EFD-8020-67D146A850E0}"),
        pid = 15
    };

    public WsdPortUtils(IRegistryHelper registryHelper, INetworkHelper networkHelper)
    {
        this.registryHelper = registryHelper;
        this.networkHelper = networkHelper;
    }

    public string GetWsdPortAddress(PORT_INFO_2 localPort)
    {
        var deviceGuid = GetWsdDeviceGuid(localPort.pPortName);
        if (deviceGuid == null)
        {
            return string.Empty;
        }

        // The list covers every present device in every class, so the container search is not
        // limited to printer devices.
        using var deviceInfo = SetupDiGetClassDevs(0, null, (HWND)0, DIGCF.DIGCF_ALLCLASSES | DIGCF.DIGCF_PRESENT);
        if (((SafeHANDLE)deviceInfo).IsNull || deviceInfo.IsInvalid)
        {
            Serilog.Log.Error("WSD - SetupDiGetClassDevs returned null. Error {0}. Port: {1}", Kernel32.GetLastError(), localPort.pPortName);
            return string.Empty;
        }

        try
        {
            return GetNetworkAddress(deviceInfo, deviceGuid);
        }
        catch (Exception ex)
        {
            Serilog.Log.Error("WSD - Error getting WSD address for the port {0}: {1}", localPort.pPortName, ex.Message);
        }
        finally
        {
            // The list is destroyed explicitly and the handle then marked invalid, so disposal at
            // the end of the using scope doesn't release it a second time.
            SetupDiDestroyDeviceInfoList(deviceInfo);
            deviceInfo.SetHandleAsInvalid();
        }

        return string.Empty;
    }

    private Guid? GetWsdDeviceGuid(string portName)
    {
        // A missing value and a blank value both come back as an empty string and are treated
        // alike.
        var deviceIdStr = (string)registryHelper.GetValue($"{WsdPortsKey}{portName}", "ContainerID", string.Empty);
        if (string.IsNullOrWhiteSpace(deviceIdStr))
        {
            Serilog.Log.Error("WSD - Contained ID returned null. Port: {0}", portName);
            // For Guid? this returns null, which makes GetWsdPortAddress return an empty string.
            return default;
        }

        if (Guid.TryParse(deviceIdStr, out var guid))
        {
            Serilog.Log.Verbose("WSD - GUID found: {0}", guid.ToString());
            return guid;
        }
        Serilog.Log.Error("WSD - Error parsing GUID {0}. Port: {1}", deviceIdStr, portName);
        return default;
    }

    private string GetNetworkAddress(SafeHDEVINFO deviceInfo, Guid? deviceGuid)
    {
        if (!deviceGuid.HasValue)
        {
            return string.Empty;
        }

        var info = new SP_DEVINFO_DATA
        {
            cbSize = (uint)Marshal.SizeOf(new SP_DEVINFO_DATA())
        };
        uint deviceIndex = 0;
        // Enumeration returns false once the index passes the last device, which ends the loop.
        // The index is advanced first, so devices that don't match still move it forward.
        while (SetupDiEnumDeviceInfo((HDEVINFO)deviceInfo, deviceIndex, ref info))
        {
            deviceIndex++;
            // A device that matches the container but has no usable address doesn't end the
            // search, so other devices in the same container are still tried.
            if (SetupDiGetDeviceProperty((HDEVINFO)deviceInfo, ref info, in containerPropKey, out var propValue) &&
                propValue is Guid cGuid && cGuid == deviceGuid)
            {
                Serilog.Log.Verbose("WSD - Container found");
                //Found
                var address = GetAddressProp(deviceInfo, info);
                if (!string.IsNullOrWhiteSpace(address))
                {
                    return address;
                }
            }
        }

        return string.Empty;
    }

    private string GetAddressProp(SafeHDEVINFO deviceInfo, SP_DEVINFO_DATA infoData)
    {
        //https://learn.microsoft.com/pt-br/windows/win32/wsw/why-the-port-description-differs-from-the-ip-port-number-for-a-wsd-port
        // Keys are tried in this fixed order and the first one that yields a non-blank address
        // wins.
        foreach (var address in new[] { this.address1PropKey, this.address2PropKey, this.address3PropKey })
        {
            // Only string property values are used. A missing property, or one of another type,
            // falls through to the next key.
            if (SetupDiGetDeviceProperty((HDEVINFO)deviceInfo, ref infoData, in address, out var propValue) &&
                propValue is string addressStr)
            {
                var ipAddress = ParseWsdAddress(addressStr);
                // Only a non-blank result from the network helper ends the search. A blank one
                // moves on to the next key.
                ipAddress = networkHelper.GetIPAddress(ipAddress);
                if (!string.IsNullOrWhiteSpace(ipAddress))
                {
                    return ipAddress;
                }
            }
        }

        return string.Empty;
    }

    private static string ParseWsdAddress(string address)
    {
        if (string.IsNullOrWhiteSpace(address))
        {
            return string.Empty;
        }
        Serilog.Log.Verbose("WSD - Parsing {0}", address);
        if (Uri.TryCreate(address, UriKind.Absolute, out var uri) && uri != null)
        {
            return uri.Host;
        }
        else if (IPAddress.TryParse(address, out var ip))
        {
            return ip?.ToString() ?? string.Empty;
        }

        return string.Empty;
    }
}
