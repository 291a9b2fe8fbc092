/*
 * Declares a check on a list of ports that also takes flags allowing remote ports and LPD ports.
 */
namespace CalleNix.Domain.Commons.Validators;

public interface IPortExceptionValidator
{
    bool ValidatePortException(List<string> ports, bool allowRemotePorts, bool allowLpdPorts);
}
