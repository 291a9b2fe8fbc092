/*
 * Returns the OSPlatform value of the current machine.
 */
using System.Runtime.InteropServices;

namespace CalleNix.Domain.Commons
{
    public interface IOSInformation
    {
        OSPlatform GetOsPlatform();
    }
}
