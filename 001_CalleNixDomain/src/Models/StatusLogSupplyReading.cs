/*
 * Groups total and color counter values and a read time with the supply states recorded at that
 * reading, written as Supplies/Supply elements. DateTimeRead is serialized as text in yyyy/MM/dd
 * HH:mm:ss invariant format, and unreadable text throws on read.
 */
using System.Xml.Serialization;

namespace CalleNix.Domain.Models;

using System.Diagnostics.CodeAnalysis;
using System.Globalization;

[XmlRoot("SuppliesReadings")]
public class StatusLogSupplyReading
{
    public int CounterTotal { get; set; }
    public int CounterColor { get; set; }

    [XmlIgnore]
    public DateTime DateTimeRead { get; set; }

    [XmlElement("DateTimeRead")]
    [ExcludeFromCodeCoverage]
    public string DateTimeReadStr
    {
        get => this.DateTimeRead.ToString("yyyy/MM/dd HH:mm:ss", CultureInfo.InvariantCulture);
        set => this.DateTimeRead = DateTime.Parse(value, CultureInfo.InvariantCulture);
    }

    [XmlArray("Supplies")]
    [XmlArrayItem("Supply")]
    public List<StatusLogSupplyHistoric> SuppliesHistorics { get; set; } = [];
}
