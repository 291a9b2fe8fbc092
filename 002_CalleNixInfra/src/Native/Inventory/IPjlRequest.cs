/*
 * Declares page-count and configuration requests to a device path, both returning strings.
 */
namespace CalleNix.Infra.Native.Inventory;

public interface IPjlRequest
{
    string InfoPageCount(string devicePath);
    string InfoConfig(string devicePath);
}
