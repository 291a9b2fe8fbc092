/*
 * Replaces the title of the given print job.
 */
namespace CalleNix.Domain.Commons;

using CalleNix.Domain.Models;

public interface IJobTitleUtils
{
    void SetJobTitle(PrintJob job, string newTitle);
}
