/*
 * Requires a PrintLog's ComputerMetaData to be present, then applies
 * ComputerMetadataLogValidator's non-empty field rules to it.
 */
using FluentValidation;

namespace CalleNix.Domain.Models;

public class PrintLogValidator : AbstractValidator<PrintLog>
{
    public PrintLogValidator()
    {
        _ = RuleFor(pl => pl.ComputerMetaData)
            .NotNull()
            .SetValidator(new ComputerMetadataLogValidator());
    }
}
