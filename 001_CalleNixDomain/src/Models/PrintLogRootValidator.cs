/*
 * Validates a PrintLogRoot by requiring its PrintLog and passing it on to PrintLogValidator for
 * the computer metadata checks.
 */
using FluentValidation;
using FluentValidation.Results;

namespace CalleNix.Domain.Models;

public class PrintLogRootValidator : AbstractValidator<PrintLogRoot>
{
    public PrintLogRootValidator()
    {
        _ = RuleFor(plr => plr.PrintLog)
            .NotNull()
            .SetValidator(new PrintLogValidator());
    }
}
