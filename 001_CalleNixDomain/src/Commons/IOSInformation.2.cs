/*
 * Reports which OS platform the program is running on.
 */
namespace CalleNix.Domain.Commons;

using System.Runtime.InteropServices;

public interface IOSInformation
{
    OSPlatform GetOsPlatform();
}
