/*
 * Validates a token request: the input must exist, name a non-empty virtual queue id, and set both
 * the expired and deleted renewal flags.
 */
using FluentValidation;
using CalleNix.Domain.Models.VirtualQueues;

namespace CalleNix.Domain.Commons.Validators;

/// <inheritdoc />
public class VirtualQueuesTokenInputValidator : AbstractValidator<VirtualQueuesTokenInput>
{
    public VirtualQueuesTokenInputValidator()
    {
        RuleFor(v => v).NotNull();
        RuleFor(v => v.VirtualQueueId).NotEmpty();
        RuleFor(v => v.CreateNewIfExpired).NotNull();
        RuleFor(v => v.CreateNewIfDeleted).NotNull();
    }
}
