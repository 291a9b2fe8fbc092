/*
 * Declares a boolean processing call that takes one print job.
 */
using CalleNix.Domain.Models;

namespace CalleNix.Domain.Features.ChargeBack;

public interface IChargebackTitleSelection
{
    bool Process(PrintJob job);
}
