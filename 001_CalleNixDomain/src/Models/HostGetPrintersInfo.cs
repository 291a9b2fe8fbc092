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

/// <summary>
/// A local printer as it is sent to the host's AddPrinter call; address and port stay empty for a
/// printer with no network port.
/// </summary>
public class HostAddPrinterDeviceInfo
{
    public string PrinterName {get;set;} = string.Empty;
    public string ModelName {get;set;} = string.Empty;
    public string Manufacturer {get;set;} = string.Empty;
    public string MacAddress {get;set;} = string.Empty;
    public string SerialNumber {get;set;} = string.Empty;
    public string AddressName {get;set;} = string.Empty;
    public string AddressPort {get;set;} = string.Empty;
    public bool IsLocal {get;set;}
    public bool IsUsb {get;set;}
    public List<HostAddPrinterShareNameInfo> Shares {get;set;} = new();
}
