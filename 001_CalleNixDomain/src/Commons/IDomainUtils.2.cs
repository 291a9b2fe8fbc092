/*
 * Fills domain information into the given print job in place.
 */
namespace CalleNix.Domain.Commons;

using CalleNix.Domain.Models;

public interface IDomainUtils
{
    void FillDomainInfo(PrintJob job);
}
