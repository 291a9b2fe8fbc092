/*
 * Processes a print job asynchronously and returns no result.
 */
namespace CalleNix.Domain.Commons.Services;

using CalleNix.Domain.Models;
using System.Threading.Tasks;
using System.Threading;

public interface IWinJobService
{
    Task ProcessJob(PrintJob printJob, CancellationToken cToken);
}
