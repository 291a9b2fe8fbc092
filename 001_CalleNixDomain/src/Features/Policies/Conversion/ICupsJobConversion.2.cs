/*
 * Declares a boolean conversion call on one print job.
 */
using CalleNix.Domain.Models;

namespace CalleNix.Domain.Features.Policies.Conversion;

public interface ICupsJobConversion
{
    bool ConvertCupsJob(PrintJob job);
}
