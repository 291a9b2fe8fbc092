/*
 * One supply state, serialized under a Supply root: type, color, fill percent, capacity,
 * identification, unit and control id. DateTimeRead is written through DateTimeReadStr in
 * yyyy/MM/dd HH:mm:ss invariant format, so sub-second precision does not survive a round trip.
 */
using System.Globalization;

namespace CalleNix.Domain.Models;

using System.Diagnostics.CodeAnalysis;
using System.Xml.Serialization;

[XmlRoot("Supply")]
public class StatusLogSupplyHistoric
{
    public string SupplyType { get; set; } = string.Empty;
    public string SupplyColor { get; set; } = string.Empty;
    /// <summary>
    /// StatusPercent and MaxCapacity are plain ints with no range check here.
    /// </summary>
    public int StatusPercent { get; set; }
    public int MaxCapacity { get; set; }
    public string SerialNumber { get; set; } = string.Empty;
    public string SupplyUnit { get; set; } = string.Empty;
    public string ModelName { get; set; } = string.Empty;
    public string PartNumber { get; set; } = string.Empty;
    public string ClientControlID { get; set; } = string.Empty;

    [XmlIgnore]
    public DateTime DateTimeRead { get; set; }

    [XmlElement("DateTimeRead")]
    [ExcludeFromCodeCoverage]
    public string DateTimeReadStr
    {
        get => this.DateTimeRead.ToString("yyyy/MM/dd HH:mm:ss", CultureInfo.InvariantCulture);
        // Text that DateTime.Parse cannot read throws during deserialization.
        set => this.DateTimeRead = DateTime.Parse(value, CultureInfo.InvariantCulture);
    }
}
