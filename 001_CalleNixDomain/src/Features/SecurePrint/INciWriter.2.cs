/*
 * Declares a synchronous WriteNci for a print job that returns nothing but still takes a
 * cancellation token.
 */
using CalleNix.Domain.Models;
using System.Threading;

namespace CalleNix.Domain.Features.SecurePrint;

public interface INciWriter
{
    void WriteNci(PrintJob job, CancellationToken cToken);
}
