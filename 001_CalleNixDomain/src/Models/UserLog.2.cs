/*
 * User record serialized under a User root, with Id, Logon and Domain written as UserID, LogonName
 * and DomainName elements; DomainType stays a plain int.
 */
using System.Xml.Serialization;

namespace CalleNix.Domain.Models;

/// <summary>Contains user information patch data.</summary>
[XmlRoot("User")]
public class UserLog
{

    [XmlElement("UserID")]
    public int Id { get; set; } = 0;

    public int DomainType { get; set; }

    [XmlElement("LogonName")]
    public string Logon { get; set; } = string.Empty;
    public string FullName { get; set; } = string.Empty;

    [XmlElement("DomainName")]
    public string Domain { get; set; } = string.Empty;
}
