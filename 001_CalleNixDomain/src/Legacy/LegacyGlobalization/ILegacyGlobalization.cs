/*
 * Declares a mapping from a resource key to a globalized string.
 */
namespace CalleNix.Domain.Legacy.LegacyGlobalization;
public interface ILegacyGlobalization
{
    string Globalize(string resourceKey);
}
