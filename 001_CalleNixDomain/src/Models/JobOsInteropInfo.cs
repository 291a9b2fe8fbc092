/*
 * Records whether a job was redirected and which print system handled it; the print system starts
 * as Unknown.
 */
namespace CalleNix.Domain.Models;

public class JobOsInteropInfo
{
    public bool IsRedirectedJob { get; set; }
    public PrintSystem PrintSystem { get; set; } = PrintSystem.Unknown;
}
