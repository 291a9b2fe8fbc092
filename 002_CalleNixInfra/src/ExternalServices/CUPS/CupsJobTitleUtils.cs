/*
 * Satisfies the job-title interface for CUPS; SetJobTitle leaves the job and title untouched.
 */
using CalleNix.Domain.Commons;
using CalleNix.Domain.Models;

namespace CalleNix.Infra.ExternalServices.CUPS;

public class CupsJobTitleUtils : IJobTitleUtils
{
    public void SetJobTitle(PrintJob job, string newTitle)
    {
    }
}
