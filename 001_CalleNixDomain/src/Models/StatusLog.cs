/*
 * Defines the status report serialized to XML: format version 6 by default, computer metadata,
 * product details and printer devices written as PrintersDevices/PrinterDevice elements.
 * CreatedDate is not serialized directly; CreatedDateStr writes it as yyyy/MM/dd HH:mm:ss in
 * invariant culture and parses it back on read. StatusLogValidator requires the metadata to pass
 * ComputerMetadataLogValidator and the device list to have at least one entry.
 */
using System.Xml.Serialization;
using FluentValidation;

namespace CalleNix.Domain.Models;

using System.Diagnostics.CodeAnalysis;
using System.Globalization;

public class StatusLog
{
    public int Version { get; set; } = 6;

    public int IsInventory { get; set; }

    public ComputerMetaDataLog ComputerMetadata { get; set; } = new();

    public int TimeZoneID { get; set; }

    public string EnterpriseKey { get; set; } = string.Empty;
    public string ErrorResourceString { get; set; } = string.Empty;
    public string ProductName { get; set; } = string.Empty;
    public string ProductVersion { get; set; } = string.Empty;

    [XmlArray("PrintersDevices")]
    [XmlArrayItem("PrinterDevice")]
    public List<StatusLogPrinterDevice> PrintersDevicesList { get; set; } = [];

    [XmlIgnore]
    public DateTime CreatedDate { get; set; }

    [XmlElement("CreatedDate")]
    [ExcludeFromCodeCoverage]
    public string CreatedDateStr
    {
        get => this.CreatedDate.ToString("yyyy/MM/dd HH:mm:ss", CultureInfo.InvariantCulture);
        // Text that DateTime.Parse cannot read throws during deserialization, and a time with
        // milliseconds loses them when written, so it does not round-trip exactly.
        set => this.CreatedDate = DateTime.Parse(value, CultureInfo.InvariantCulture);
    }
}

public class StatusLogValidator : AbstractValidator<StatusLog>
{
    public StatusLogValidator()
    {
        _ = RuleFor(sl => sl.ComputerMetadata)
            .NotNull()
            .SetValidator(new ComputerMetadataLogValidator());

        _ = RuleFor(sl => sl.PrintersDevicesList)
            .NotEmpty();
    }
}
