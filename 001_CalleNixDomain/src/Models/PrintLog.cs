/*
 * Models the body of the XML print log: header fields, computer metadata, and lists of printers,
 * jobs and users. Each list item takes the element name given in its XmlArrayItem attribute. The
 * creation date is carried as a fixed-format string through CreatedDateStr.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Xml.Serialization;

namespace CalleNix.Domain.Models;

public class PrintLog
{
    public int Version { get; set; } = 9;
    public virtual bool CreateQueues { get; set; } = false;
    public bool QueuesSync { get; set; } = false;
    public string EnterpriseKey { get; set; } = string.Empty;
    public string ErrorResourceString { get; set; } = string.Empty;
    public string ProductName { get; set; } = string.Empty;
    public string ProductVersion { get; set; } = string.Empty;
    /// <summary>
    /// XmlIgnore keeps the DateTime value itself out of the XML; only the string form below is
    /// written.
    /// </summary>
    [XmlIgnore]
    public DateTime CreatedDate { get; set; }
    [XmlElement("CreatedDate")]
    public string CreatedDateStr
    {
        // Both directions use the invariant culture, and the format keeps whole seconds. A string
        // that DateTime.Parse cannot read throws a FormatException during deserialization.
        get => CreatedDate.ToString("yyyy/MM/dd HH:mm:ss", CultureInfo.InvariantCulture);
        set => CreatedDate = DateTime.Parse(value, CultureInfo.InvariantCulture);
    }
    public int IsEmbedded { get; set; }
    public ComputerMetaDataLog ComputerMetaData { get; set; } = new();
    [XmlArray]
    [XmlArrayItem("Printer")]
    public List<PrinterLog> Printers { get; set; } = new();
    [XmlArray]
    [XmlArrayItem("PrintJob")]
    public List<PrintJobLog> PrintJobs { get; set; } = new();
    [XmlArray]
    [XmlArrayItem("User")]
    public List<UserLog> Users { get; set; } = new();
}
