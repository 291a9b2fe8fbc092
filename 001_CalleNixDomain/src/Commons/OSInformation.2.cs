/*
 * Maps the running OS to an OSPlatform value, checking Windows, Linux, macOS and FreeBSD in that
 * order; any other OS throws NotSupportedException.
 */
using System.Diagnostics.CodeAnalysis;
using System.Runtime.InteropServices;

namespace CalleNix.Domain.Commons;

[ExcludeFromCodeCoverage]
public class OSInformation : IOSInformation
{
    public OSPlatform GetOsPlatform()
    {
        if (OperatingSystem.IsWindows()) return OSPlatform.Windows;

        if (OperatingSystem.IsLinux()) return OSPlatform.Linux;

        if (OperatingSystem.IsMacOS()) return OSPlatform.OSX;

        if (OperatingSystem.IsFreeBSD()) return OSPlatform.FreeBSD;

        throw new NotSupportedException("Unknown operating system");
    }
}
