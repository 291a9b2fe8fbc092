/*
 * Declares parsing that turns a PrintJob into a PrintJob, plus an unsigned job size query.
 */
using CalleNix.Domain.Models;

namespace CalleNix.Domain.ExternalServices.CUPS;

public interface ICupsJobParser
{
    PrintJob Parse(PrintJob job);

    uint GetJobSize(PrintJob job);
}
