/*
 * Processes an incoming print job, or a job released with extra input, and returns a JobResult:
 * success, blocked, error, user canceled, redirected or offline printer.
 */
namespace CalleNix.Domain.Commons.Services;

using CalleNix.Domain.Commons.Contexts;
using CalleNix.Domain.Models;
using CalleNix.Domain.Models.ReleaserModels;
using System.Threading;
using System.Threading.Tasks;

public interface ICupsJobService
{
    Task<JobResult> ProcessJob(PrintJob printJob, CancellationToken cToken);

    Task<JobResult> ProcessReleasedJob(PrintJob printJob, ReleaseJobApiInput input, CancellationToken cToken);
}
