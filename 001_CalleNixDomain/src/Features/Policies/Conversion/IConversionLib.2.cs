/*
 * Declares a boolean conversion of a job, driven by mono and duplex flags.
 */
using CalleNix.Domain.Models;

namespace CalleNix.Domain.Features.Policies.Conversion;

public interface IConversionLib
{
    bool ProcessConversion(PrintJob job, bool convertToMono, bool convertToDuplex);
}
