/*
 * Validates a user station ban request: the input must exist, carry a non-empty station id and set
 * a ban value.
 */
using FluentValidation;
using CalleNix.Domain.Models.VirtualQueues;

namespace CalleNix.Domain.Commons.Validators;

/// <inheritdoc />
public class UserStationBanInputValidator : AbstractValidator<UserStationBanInput>
{
    public UserStationBanInputValidator()
    {
        RuleFor(v => v)
            .NotNull();
        RuleFor(v => v.UserStationId).NotEmpty();
        RuleFor(v => v.Ban).NotNull();
    }
}
