/*
 * Declares asynchronous legacy processing of a print job that produces a JobResult.
 */
using CalleNix.Domain.Commons.Contexts;
using CalleNix.Domain.Models;
using System.Threading;
using System.Threading.Tasks;

namespace CalleNix.Domain.Legacy;

public interface IJobProcessorLegacy
{
    Task<JobResult> ProcessJobLegacy(PrintJob job, CancellationToken cToken);
}
