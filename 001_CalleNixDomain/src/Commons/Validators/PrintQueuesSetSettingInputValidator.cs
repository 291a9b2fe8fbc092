using FluentValidation;
using CalleNix.Domain.Models;

namespace CalleNix.Domain.Commons.Validators;

/// <inheritdoc />
public class PrintQueuesSetSettingInputValidator : AbstractValidator<PrintQueuesSetSettingInput>
{
    public PrintQueuesSetSettingInputValidator()
    {
        RuleFor(v => v).NotNull();
        // Whether the id names a known print queue is left to the service, which reports
        // PrintQueueNotFound.
        RuleFor(v => v.PrinterId).NotEmpty();
        // Value has no rule: null is valid for accounting, and the secure-print endpoint refuses
        // null itself.
    }
}
