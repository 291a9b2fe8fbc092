/*
 * One printer counter reading: type, total, black and color counts, and read time. DateTimeRead is
 * serialized through DateTimeReadStr in yyyy/MM/dd HH:mm:ss invariant format, so sub-second
 * precision is lost in a round trip and unreadable text throws on read.
 */
using System.Xml.Serialization;

namespace CalleNix.Domain.Models;

using System.Diagnostics.CodeAnalysis;
using System.Globalization;

public class StatusLogCounter
{
    public string CounterType { get; set; } = string.Empty;
    public int CounterNumber { get; set; }
    public int CounterNumberBlack { get; set; }
    public int CounterNumberColor { get; set; }

    [XmlIgnore]
    public DateTime DateTimeRead { get; set; }

    [XmlElement("DateTimeRead")]
    [ExcludeFromCodeCoverage]
    public string DateTimeReadStr
    {
        get => this.DateTimeRead.ToString("yyyy/MM/dd HH:mm:ss", CultureInfo.InvariantCulture);
        set => this.DateTimeRead = DateTime.Parse(value, CultureInfo.InvariantCulture);
    }
}
