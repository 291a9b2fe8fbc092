/*
 * Models a user entry in the XML print log. XmlElement renames Id, Logon and Domain to UserID,
 * LogonName and DomainName in the output.
 */
using System.Xml.Serialization;

namespace CalleNix.Domain.Models;

[XmlRoot("User")]
public class UserLog
{
    [XmlElement("UserID")]
    public int Id { get; set; }
    [XmlElement("LogonName")]
    public string Logon { get; set; } = string.Empty;
    public string FullName { get; set; } = string.Empty;
    [XmlElement("DomainName")]
    public string Domain { get; set; } = string.Empty;
    public int DomainType { get; set; }
}
