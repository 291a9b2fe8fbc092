/*
 * Tells whether a list of port names counts as LPD.
 */
namespace CalleNix.Domain.Commons.Validators
{
    public interface ILpdPortValidator
    {
        bool IsLpd(List<string> ports);
    }
}
