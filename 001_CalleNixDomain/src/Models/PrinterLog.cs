/*
 * Models a printer entry in the XML print log: Id is written as an ID attribute and the other
 * members as elements. Equality and hashing use only Id and QueueName. Two entries that match on
 * those two fields count as equal even when their addresses or flags differ, which affects sets,
 * dictionaries and Distinct.
 */
using System;
using System.Xml.Serialization;

namespace CalleNix.Domain.Models;

[XmlRoot("Printer")]
public class PrinterLog
{
    public string AddressMAC { get; set; } = string.Empty;
    public string AddressName { get; set; } = string.Empty;
    public string AddressPort { get; set; } = string.Empty;
    public string DeviceManufacturer { get; set; } = string.Empty;
    public string DeviceModelName { get; set; } = string.Empty;
    public string DeviceSerialNumber { get; set; } = string.Empty;
    [XmlAttribute("ID")]
    public int Id { get; set; }
    public bool IsColor { get; set; }
    public bool IsCopier { get; set; }
    public bool IsDuplex { get; set; }
    public bool IsFax { get; set; }
    public bool IsScan { get; set; }
    public string QueueDriverName { get; set; } = string.Empty;
    public string QueueName { get; set; } = string.Empty;
    public string QueuePort { get; set; } = string.Empty;
    public string QueueShareName { get; set; } = string.Empty;
    public int PrinterType { get; set; }

    public override bool Equals(object obj)
    {
        if (obj == null)
        {
            return false;
        }
        if (obj is not PrinterLog other)
        {
            return false;
        }

        // QueueName is compared with ordinal, case-sensitive string equality.
        return other.Id == this.Id && other.QueueName == this.QueueName;
    }

    /// <summary>
    /// Combines the same two fields that Equals compares, so equal objects get equal hashes.
    /// </summary>
    public override int GetHashCode() => HashCode.Combine(Id, QueueName);
}
