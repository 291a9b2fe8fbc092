/*
 * Describes a printer found during enumeration; every field is required at creation and cannot
 * change afterwards. A second class holds the result of parsing a CUPS PPD file into a driver name
 * and queue settings.
 */
namespace CalleNix.Domain.Models;

#nullable disable

public class EnumeratedPrinter
{
    public required string Name {get;init;}
    public required string Driver {get;init;}
    public required string ShareName {get;init;}
    public required string SeparatorFile {get;init;}
    public required string SpoolDir {get;init;}
    public required List<string> Ports {get;init;}
    public required string NetworkAddress {get;init;}
    public required PrinterType Type {get;init;}
    public required CupsLocalQueueSettings CupsQueueSettings {get;init;}
    public required string Model {get;init;}
    public required string Manufacturer {get;init;}
    public required string SerialNumber {get;init;}
    public required string CheckSum {get;init;}
}

/// <summary>
/// Starts with an empty driver and non-null settings, so both can be read before anything is
/// assigned.
/// </summary>
public class CupsPpdParseResult
{
    public string Driver {get;set;} = string.Empty;
    public CupsLocalQueueSettings CupsQueueSettings {get;set;} = new();
}
