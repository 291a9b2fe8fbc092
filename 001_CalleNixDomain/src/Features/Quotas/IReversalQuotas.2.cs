/*
 * Declares an asynchronous quota return for a print job, given the printed page count, that yields
 * a PrintJob.
 */
using CalleNix.Domain.Models;
using System.Threading;
using System.Threading.Tasks;

namespace CalleNix.Domain.Features.Quotas;

public interface IReversalQuotas
{
    Task<PrintJob> ReturnQuotas(uint printedPages, PrintJob job, CancellationToken cToken);      
}
