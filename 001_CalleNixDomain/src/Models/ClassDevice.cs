/*
 * Holds string details for one device (service name, path, USB port and two registry keys); every
 * field defaults to an empty string, never null.
 */
using CalleNix.Domain.Models;  

namespace CalleNix.Domain.Models;
public class ClassDevice
{
    public string ServiceName { get; set; } = string.Empty;
    public string DevicePath { get; set; } = string.Empty;
    public string UsbPort { get; set; } = string.Empty;
    public string DeviceRegKey { get; set; } = string.Empty;
    public string DeviceInstanceRegKey { get; set; } = string.Empty;
}
