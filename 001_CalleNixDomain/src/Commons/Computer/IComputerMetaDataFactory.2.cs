/*
 * Gathers network and operating-system details of the host into a ComputerMetaData object. Create
 * fills the address fields from the network helper and then asks the runtime helper for the
 * platform. Windows names are derived from version numbers. Linux takes the raw OS version string.
 * macOS names come from the second space-separated token of that string, and any other platform
 * throws.
 */
namespace CalleNix.Domain.Commons.Computer;

using CalleNix.Domain.Models;

public interface IComputerMetaDataFactory
{
    ComputerMetaData Create();
}

public class ComputerMetaDataFactory : IComputerMetaDataFactory
{
    private readonly INetworkHelper networkHelper;
    private readonly IRuntimeHelper runtimeHelper;

    public ComputerMetaDataFactory(INetworkHelper networkHelper, IRuntimeHelper runtimeHelper)
    {
        this.networkHelper = networkHelper;
        this.runtimeHelper = runtimeHelper;
    }

    public ComputerMetaData Create()
    {
        var metaData = new ComputerMetaData
        {
            PrimaryUnicastAddress = networkHelper.GetPrimaryUnicastAddr(),
            MacAddress = networkHelper.GetPrimaryMacAddress(),
            NetworkAddresses = networkHelper.GetAllNetworkAddr()
        };

        // The network helper is called before this check, so on an unsupported platform those
        // calls still run before the exception.
        if (runtimeHelper.IsOSPlatform(System.Runtime.InteropServices.OSPlatform.Windows))
        {
            metaData.OSVersionName = GetWindowsVersionName();
        }
        else if (runtimeHelper.IsOSPlatform(System.Runtime.InteropServices.OSPlatform.Linux))
        {
            metaData.OSVersionName = runtimeHelper.GetOSVersionString();
        }
        else if (runtimeHelper.IsOSPlatform(System.Runtime.InteropServices.OSPlatform.OSX))
        {
            metaData.OSVersionName = GetMacOSVersionName(runtimeHelper.GetOSVersionString());
        }
        else
        {
            throw new PlatformNotSupportedException("Unsupported OS platform.");
        }

        return metaData;
    }

    private string GetWindowsVersionName()
    {
        var version = runtimeHelper.GetWindowsVersion();
        // Major 10 covers both client and server, so the build number splits them. For example, a
        // non-server build 22631 gives "Windows 11" and a server build 17763 gives "Windows 2019".
        if (version.Major == 10)
        {
            if (!runtimeHelper.IsWindowsServer())
            {
                return version.Build >= 22000 ? "Windows 11" : "Windows 10";
            }
            else
            {
                return version.Build >= 20348 ? "Windows 2022" :
                   version.Build < 17763 ? "Windows 2016" :
                   "Windows 2019";
            }
        }

        // Only the minor number is tested here. Any non-10 version with minor 2 or 3 becomes
        // Windows 8 or Windows 2012, and everything else becomes plain "Windows".
        return (version.Minor == 2 || version.Minor == 3) ?
            (runtimeHelper.IsWindowsServer() ? "Windows 2012" : "Windows 8") :
            "Windows";
    }

    /// <summary>
    /// An empty string, a string without a space, or a non-numeric first dotted part all give
    /// "macOS". For example, "X 14.2.1" parses major 14 and gives "macOS Sonoma".
    /// </summary>
    private string GetMacOSVersionName(string versionString)
    {
        if (string.IsNullOrEmpty(versionString))
        {
            return "macOS";
        }

        var parts = versionString.Split(' ');
        if (parts.Length < 2)
        {
            return "macOS";
        }

        var versionParts = parts[1].Split('.');
        if (versionParts.Length == 0 || !int.TryParse(versionParts[0], out int majorVersion))
        {
            return "macOS";
        }

        // Majors below 11 get the legacy label, and majors of 16 or more get the unknown label.
        return majorVersion switch
        {
            15 => "macOS Sequoia",
            14 => "macOS Sonoma",
            13 => "macOS Ventura",
            12 => "macOS Monterey",
            11 => "macOS Big Sur",
            _ => majorVersion >= 16 ? "macOS (Unknown Version)" : "macOS (Legacy Version)"
        };
    }
}
