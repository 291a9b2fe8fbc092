/*
 * Requires StatusLog to be present, then applies StatusLogValidator's metadata and non-empty
 * device list rules.
 */
using FluentValidation;
using FluentValidation.Results;

namespace CalleNix.Domain.Models;

public class StatusLogRootValidator : AbstractValidator<StatusLogRoot>
{
    public StatusLogRootValidator()
    {
        _ = RuleFor(nsl => nsl.StatusLog)
            .NotNull()
            .SetValidator(new StatusLogValidator());
    }
}
