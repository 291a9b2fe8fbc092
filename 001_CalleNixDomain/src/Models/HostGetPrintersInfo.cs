namespace CalleNix.Domain.Models;

#nullable disable

/// <summary>
/// PrinterDevice is pre-created so it is never null even on an error reply.
/// </summary>
public class HostPrinterDeviceInfo
{
    public string ObjectName {get;set;} = string.Empty;
    public string Version {get;set;} = string.Empty;
    public HostRequestResult Result {get;set;}
    public string ErrorDescription {get;set;} = string.Empty;
    public HostFoundPrinters PrinterDevice {get;set;} = new();
}

public class HostAddPrinterShareNameInfo
{
    public string SharedName {get;set;} = string.Empty;
}
