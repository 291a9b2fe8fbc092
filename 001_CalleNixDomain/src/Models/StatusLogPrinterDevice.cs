/*
 * Describes one printer device in a status report: identity, location and contact, network
 * address, capability flags, counter readings and supply readings. Capability flags are ints here,
 * unlike the bools in UsbPrinterData and PrinterLog. LastRead and DateTimeRead are each written
 * through a string property in yyyy/MM/dd HH:mm:ss invariant format, while the DateTime properties
 * themselves are excluded from XML.
 */
using System.Xml.Serialization;

namespace CalleNix.Domain.Models;

using System.Diagnostics.CodeAnalysis;
using System.Globalization;

[XmlRoot("PrinterDevice")]
public class StatusLogPrinterDevice
{
    public int ID { get; set; }

    [XmlIgnore]
    public DateTime LastRead { get; set; }

    [XmlElement("LastRead")]
    [ExcludeFromCodeCoverage]
    public string LastReadStr
    {
        get => this.LastRead.ToString("yyyy/MM/dd HH:mm:ss", CultureInfo.InvariantCulture);
        // Unreadable date text throws during deserialization; milliseconds are dropped when
        // writing, so a value read back can differ from the one written.
        set => this.LastRead = DateTime.Parse(value, CultureInfo.InvariantCulture);
    }

    [XmlIgnore]
    public DateTime DateTimeRead { get; set; }

    [XmlElement("DateTimeRead")]
    [ExcludeFromCodeCoverage]
    public string DateTimeReadStr
    {
        get => this.DateTimeRead.ToString("yyyy/MM/dd HH:mm:ss", CultureInfo.InvariantCulture);
        set => this.DateTimeRead = DateTime.Parse(value, CultureInfo.InvariantCulture);
    }

    public string Contact { get; set; } = string.Empty;
    public string Location { get; set; } = string.Empty;
    public string PrinterType { get; set; } = string.Empty;
    public string Tag { get; set; } = string.Empty;
    public string IpAddressResolved { get; set; } = string.Empty;
    public string PrinterName { get; set; } = string.Empty;
    public string ModelName { get; set; } = string.Empty;
    public string Manufacturer { get; set; } = string.Empty;
    public string SerialNumber { get; set; } = string.Empty;

    public string AddressName { get; set; } = string.Empty;
    public string AddressPort { get; set; } = string.Empty;

    public string AddressMac { get; set; } = string.Empty;
    public string FirmwareVersion { get; set; } = string.Empty;
    /// <summary>
    /// Flags are plain ints with no range check here.
    /// </summary>
    public int IsCopier { get; set; }
    public int IsFax { get; set; }
    public int IsColor { get; set; }
    public int IsDuplex { get; set; }
    public int IsScan { get; set; }
    public int IsLargeMedia { get; set; }

    /// <summary>
    /// Counters serialize as Counters/Counter and supply readings as SuppliesReadings/Reading; both
    /// lists start empty, not null.
    /// </summary>
    [XmlArray("Counters")]
    [XmlArrayItem("Counter")]
    public List<StatusLogCounter> CountersList { get; set; } = [];

    [XmlArray("SuppliesReadings")]
    [XmlArrayItem("Reading")]
    public List<StatusLogSupplyReading> ReadingsList { get; set; } = [];
}
