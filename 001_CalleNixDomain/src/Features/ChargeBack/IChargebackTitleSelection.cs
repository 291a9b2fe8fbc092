/*
 * Runs chargeback title selection for a job and returns a bool.
 */
using CalleNix.Domain.Models;

namespace CalleNix.Domain.Features.ChargeBack
{
    public interface IChargebackTitleSelection
    {
        bool Process(PrintJob job);
    }
}
