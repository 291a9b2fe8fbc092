/*
 * Wraps a StatusLog under an XML ROOT element and validates itself by running a new
 * StatusLogRootValidator on each call.
 */
using System.Xml.Serialization;
using FluentValidation;
using FluentValidation.Results;

namespace CalleNix.Domain.Models;

[XmlRoot("ROOT")]
public class StatusLogRoot
{
    public virtual StatusLog StatusLog { get; set; } = new StatusLog();

    public virtual ValidationResult Validate()
    {
        var validator = new StatusLogRootValidator();

        return validator.Validate(this);
    }
}
