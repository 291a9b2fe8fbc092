/*
 * Fills the domain-related fields of a PrintJob in place.
 */
using CalleNix.Domain.Models;

namespace CalleNix.Domain.Commons
{
    public interface IDomainUtils
    {
        void FillDomainInfo(PrintJob job);
    }
}
