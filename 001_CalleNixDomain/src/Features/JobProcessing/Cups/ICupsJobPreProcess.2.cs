/*
 * Declares synchronous pre-processing of one print job.
 */
using CalleNix.Domain.Models;

namespace CalleNix.Domain.Features.JobProcessing.Cups;

public interface ICupsJobPreProcess
{
    void PreProcess(PrintJob printJob);
}
