/*
 * Parses a PrintJob into another PrintJob and computes a job's size.
 */
using CalleNix.Domain.Models;

namespace CalleNix.Domain.ExternalServices.CUPS
{
    public interface ICupsJobParser
    {
        PrintJob Parse(PrintJob job);
        uint GetJobSize(PrintJob job);
    }
}
