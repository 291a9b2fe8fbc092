/*
 * Decides from a PrintJob whether it matches a job exception rule.
 */
using CalleNix.Domain.Models;

namespace CalleNix.Domain.Commons.Validators
{
    public interface IIgnoredJobValidator
    {
        bool ValidateJobException(PrintJob job);
    }
}
