/*
 * Maps the running operating system to an OSPlatform value by testing Windows, Linux, macOS and
 * FreeBSD in that order. Any other platform throws NotSupportedException instead of getting a
 * default value.
 */
using System.Diagnostics.CodeAnalysis;
using System.Runtime.InteropServices;

namespace CalleNix.Domain.Commons
{
    [ExcludeFromCodeCoverage(Justification = "Only this method is impossible to test")]
    public class OSInformation : IOSInformation
    {
        public OSPlatform GetOsPlatform()
        {
            if (OperatingSystem.IsWindows())
                return OSPlatform.Windows;
            else if (OperatingSystem.IsLinux())
                return OSPlatform.Linux;
            else if (OperatingSystem.IsMacOS())
                return OSPlatform.OSX;
            else if (OperatingSystem.IsFreeBSD())
                return OSPlatform.FreeBSD;
            else
                throw new NotSupportedException("Unknown operating system");
        }
    }
}
