/*
 * Validates removing a user station from a virtual queue: the input must exist, and both the queue
 * id and the station id must be non-empty.
 */
using FluentValidation;
using CalleNix.Domain.Models.VirtualQueues;

namespace CalleNix.Domain.Commons.Validators;

/// <inheritdoc />
public class UserStationDeleteInputValidator : AbstractValidator<UserStationDeleteInput>
{
    public UserStationDeleteInputValidator()
    {
        RuleFor(r => r)
            .NotNull();
        RuleFor(r => r.VirtualQueueId).NotEmpty();
        RuleFor(r => r.UserStationId).NotEmpty();
    }
}
