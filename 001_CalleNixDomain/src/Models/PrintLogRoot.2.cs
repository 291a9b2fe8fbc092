/*
 * Wraps a PrintLog in an XML ROOT element and validates the whole tree with PrintLogRootValidator.
 */
using System.Xml.Serialization;

using FluentValidation.Results;

namespace CalleNix.Domain.Models;

[XmlRoot("ROOT")]
public class PrintLogRoot
{
    public virtual PrintLog PrintLog { get; set; } = new();

    public virtual ValidationResult Validate()
    {
        return new PrintLogRootValidator().Validate(this);
    }
}
