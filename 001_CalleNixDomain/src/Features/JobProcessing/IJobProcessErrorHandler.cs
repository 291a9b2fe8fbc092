/*
 * Turns an exception raised while processing a job into a JobResult, asynchronously.
 */
using System;
using CalleNix.Domain.Commons.Contexts;
using CalleNix.Domain.Models;

namespace CalleNix.Domain.Features.JobProcessing;
public interface IJobProcessErrorHandler
{
    Task<JobResult> HandleError(PrintJob job, Exception ex, CancellationToken cToken);
}
