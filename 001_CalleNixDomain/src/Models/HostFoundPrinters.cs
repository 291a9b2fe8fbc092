using System.Diagnostics.CodeAnalysis;

namespace CalleNix.Domain.Models;

#nullable disable

/// <summary>
/// A printer device the host knows, matched back to local printers by AddressName.
/// </summary>
[ExcludeFromCodeCoverage]
public class HostFoundPrinters
{
    public string AddressName {get;set;} = string.Empty;
    public string MacAddress {get;set;} = string.Empty;
    public string Manufacturer {get;set;} = string.Empty;
    public string Model {get;set;} = string.Empty;
    public string SerialNumber {get;set;} = string.Empty;
    public bool IsScan {get;set;}
    public bool IsDuplex {get;set;}
    public bool IsCopier {get;set;}
    public bool IsColor {get;set;}
    public bool IsFax {get;set;}
}
