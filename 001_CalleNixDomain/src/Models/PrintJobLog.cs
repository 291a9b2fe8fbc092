/*
 * Defines a job entry in the XML log: a data string plus extra name and value pairs, each written
 * as a DataExField element.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace CalleNix.Domain.Models;

public class PrintJobLog
{
    public string Data { get; set; } = string.Empty;
    [XmlArray]
    [XmlArrayItem("DataExField")]
    public List<PrintLogDataEx> DataEx { get; set; } = new();
}

public class PrintLogDataEx
{
    public string Name { get; set; } = string.Empty;
    public string Value { get; set; } = string.Empty;
}
