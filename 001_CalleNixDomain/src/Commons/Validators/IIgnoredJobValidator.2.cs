/*
 * Declares one boolean check applied to a single print job.
 */
using CalleNix.Domain.Models;

namespace CalleNix.Domain.Commons.Validators;

public interface IIgnoredJobValidator
{
    bool ValidateJobException(PrintJob job);
}
