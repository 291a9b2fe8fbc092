/*
 * Requests page count and configuration info for a device path, each returned as a string.
 */
namespace CalleNix.Infra.Native.Inventory;

public interface IPjlRequest
{
    string InfoPageCount(string devicePath);
    string InfoConfig(string devicePath);
}
