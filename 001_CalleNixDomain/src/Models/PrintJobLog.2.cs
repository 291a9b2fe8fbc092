/*
 * Carries a print job's Data string plus extra name/value pairs serialized as DataExField
 * elements.
 */
using System.Xml.Serialization;

namespace CalleNix.Domain.Models;

public class PrintJobLog
{
    public string Data { get; set; } = string.Empty;

    [XmlArray]
    [XmlArrayItem("DataExField")]
    public List<PrintLogDataEx> DataEx { get; set; } = [];
}
