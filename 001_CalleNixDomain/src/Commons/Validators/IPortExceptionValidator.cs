/*
 * Checks a port list against exception rules, given whether remote and LPD ports are allowed.
 */
namespace CalleNix.Domain.Commons.Validators
{
    public interface IPortExceptionValidator
    {
        bool ValidatePortException(List<string> ports, bool allowRemotePorts, bool allowLpdPorts);
    }
}
