/*
 * Describes a printer and its queue for XML serialization under a Printer root, with Id written as
 * an ID attribute. The setters of the manufacturer, model and queue text properties pass values
 * through TextSanitizer.RemoveControlChars before storing them, so what the getters return has
 * already been stripped. Equality and the hash code use only Id and QueueName, so two logs sharing
 * that pair count as one in hash sets or dictionary keys.
 */
using System.Xml.Serialization;
using CalleNix.Domain.Commons;
using CalleNix.Domain.Models;

namespace CalleNix.Domain.Models;

[XmlRoot("Printer")]
public class PrinterLog
{
    /// <summary>
    /// Backing fields start empty so the sanitized getters return empty text, not null, before any
    /// set.
    /// </summary>
    private string deviceManufacturer = string.Empty;
    private string deviceModelName = string.Empty;
    private string queueDriverName = string.Empty;
    private string queueName = string.Empty;
    private string queuePort = string.Empty;
    private string queueShareName = string.Empty;

    public string DeviceManufacturer
    {
        get => this.deviceManufacturer;
        set => this.deviceManufacturer = TextSanitizer.RemoveControlChars(value);
    }

    public string DeviceModelName
    {
        get => this.deviceModelName;
        set => this.deviceModelName = TextSanitizer.RemoveControlChars(value);
    }

    [XmlAttribute("ID")]
    public int Id { get; set; }

    public bool IsColor { get; set; }
    public bool IsCopier { get; set; }
    public bool IsDuplex { get; set; }
    public bool IsFax { get; set; }
    public bool IsScan { get; set; }
    public int PrinterType { get; set; }

    public string QueueDriverName
    {
        get => this.queueDriverName;
        set => this.queueDriverName = TextSanitizer.RemoveControlChars(value);
    }

    public string QueueName
    {
        get => this.queueName;
        set => this.queueName = TextSanitizer.RemoveControlChars(value);
    }

    public string QueuePort
    {
        get => this.queuePort;
        set => this.queuePort = TextSanitizer.RemoveControlChars(value);
    }

    public string QueueShareName
    {
        get => this.queueShareName;
        set => this.queueShareName = TextSanitizer.RemoveControlChars(value);
    }

    public string AddressMAC { get; set; } = string.Empty;
    public string AddressName { get; set; } = string.Empty;
    public string AddressPort { get; set; } = string.Empty;
    public string DeviceSerialNumber { get; set; } = string.Empty;

    /// <summary>
    /// Null or non-PrinterLog objects compare unequal; serial number, MAC, address and capability
    /// flags play no part in the comparison.
    /// </summary>
    public override bool Equals(object? obj)
    {
        if (obj == null)
        {
            return false;
        }

        return
            obj is PrinterLog other &&
            other.Id == this.Id &&
            other.QueueName == this.QueueName;
    }

    /// <summary>
    /// Combines exactly the two fields Equals compares, so equal logs always produce the same hash.
    /// </summary>
    public override int GetHashCode()
    {
        return HashCode.Combine(this.Id, this.QueueName);
    }
}
