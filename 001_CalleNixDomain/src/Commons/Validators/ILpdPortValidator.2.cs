/*
 * Declares a boolean test over a list of port name strings.
 */
namespace CalleNix.Domain.Commons.Validators;

public interface ILpdPortValidator
{
    bool IsLpd(List<string> ports);
}
