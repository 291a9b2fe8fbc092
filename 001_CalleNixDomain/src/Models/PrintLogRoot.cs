/*
 * Puts a PrintLog under a ROOT XML element. Validate builds a new PrintLogRootValidator on each
 * call and returns its FluentValidation result.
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
        var validator = new PrintLogRootValidator();
        
        return validator.Validate(this);
    }
}
