/*
 * Describes the computer sending a log: operating system, strong name, computer name and network
 * addresses, serialized to XML with NetworkAddresses wrapping NetworkAddress items.
 * ComputerMetadataLogValidator requires all four to be non-null and non-empty. The string defaults
 * are empty, so a fresh object fails every rule until each field is filled, and an empty address
 * list also fails.
 */
using System.Xml.Serialization;
using FluentValidation;

namespace CalleNix.Domain.Models;

public class ComputerMetaDataLog
{
    public string OperationalSystem { get; set; } = string.Empty;
    public string StrongName { get; set; } = string.Empty;

    public string ComputerName { get; set; } = string.Empty;

    [XmlArray("NetworkAddresses")]
    [XmlArrayItem("NetworkAddress")]
    public List<NetworkAddress> NetworkAddresses { get; set; } = new();
}

public class ComputerMetadataLogValidator : AbstractValidator<ComputerMetaDataLog>
{

    public ComputerMetadataLogValidator()
    {

        RuleFor(c => c.NetworkAddresses)
                    .NotNull()
                    .NotEmpty();
        RuleFor(c => c.ComputerName)
                    .NotNull()
                    .NotEmpty();
        RuleFor(c => c.OperationalSystem)
                    .NotNull()
                    .NotEmpty();
        RuleFor(c => c.StrongName)
                    .NotNull()
                    .NotEmpty();
    }
}
