using FluentValidation;
using CalleNix.Domain.Models.VirtualQueues;

namespace CalleNix.Domain.Commons.Validators;

/// <inheritdoc />
public class RegisterUserStationInputValidator : AbstractValidator<RegisterUserStationInput>
{
    public RegisterUserStationInputValidator()
    {
        RuleFor(v => v).NotNull();
        // Guid.Empty is the unset value, so NotEmpty rejects a missing strong name.
        RuleFor(v => v.StrongName).NotEmpty();
        // Both are stored on the user station, whose columns are capped at 255 characters. The
        // address is filled in by the controller before this validator runs.
        RuleFor(v => v.HostName).NotEmpty().MaximumLength(255);
        RuleFor(v => v.StationIpAddress).NotEmpty().MaximumLength(255);
    }
}
