/*
 * Platform checks, server detection, the Windows version and OS version text;
 * ComputerMetaDataFactory builds its OS name from these.
 */
using System.Runtime.InteropServices;

namespace CalleNix.Domain.Commons
{
    public interface IRuntimeHelper
    {
        bool IsOSPlatform(OSPlatform osPlatform);
        bool IsWindowsServer();
        Version GetWindowsVersion();
        string GetOSVersionString();
    }
}
