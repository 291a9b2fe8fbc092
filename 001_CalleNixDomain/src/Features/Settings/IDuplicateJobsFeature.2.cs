/*
 * Declares a duplicate-jobs feature step that runs against a print job and returns nothing.
 */
using CalleNix.Domain.Models;

namespace CalleNix.Domain.Features.Settings;

public interface IDuplicateJobsFeature
{
    void ExecuteFeature(PrintJob job);
}
