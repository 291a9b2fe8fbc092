/*
 * Validates a request to delete a virtual queue token: the input must exist and name a non-empty
 * queue id.
 */
using FluentValidation;
using CalleNix.Domain.Models.VirtualQueues;

namespace CalleNix.Domain.Commons.Validators;

/// <inheritdoc />
public class VirtualQueuesDeleteTokenInputValidator : AbstractValidator<VirtualQueuesDeleteTokenInput>
{
    public VirtualQueuesDeleteTokenInputValidator()
    {
        RuleFor(v => v).NotNull();
        RuleFor(v => v.VirtualQueueId)
            .NotEmpty();
    }
}
