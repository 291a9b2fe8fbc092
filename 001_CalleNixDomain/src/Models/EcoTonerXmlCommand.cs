/*
 * Describes an XML command with root element EcoToner that names the spool file, queue, queue
 * driver, language type and economy level. XmlSerializer writes each property under the lowercase
 * element name given in its attribute.
 */
using System.Xml.Serialization;

namespace CalleNix.Domain.Models;

#nullable disable

[XmlRoot("EcoToner")]
public class EcoTonerXmlCommand
{
    [XmlElement("version")]
    public required string Version {get;set;}
    [XmlElement("file")]
    public required string SplFilePath {get;set;}
    [XmlElement("queueName")]
    public required string QueueName {get;set;}
    [XmlElement("queueDriverName")]
    public required string QueueDriverName {get;set;}
    [XmlElement("languageType")]
    public int LanguageType {get;set;}
    [XmlElement("economy")]
    public int Economy {get;set;}
}
