/*
 * Wraps the OS queries used by ComputerMetaDataFactory: a platform test, a Windows server check,
 * the Windows version and the OS version string.
 */
namespace CalleNix.Domain.Commons;

using System.Runtime.InteropServices;
using Vanara.Extensions.Reflection;
using Vanara.PInvoke;
using static Vanara.PInvoke.Kernel32;

public interface IRuntimeHelper
{
    bool IsOSPlatform(OSPlatform osPlatform);
    bool IsWindowsServer();
    Version GetWindowsVersion();
    string GetOSVersionString();
}
