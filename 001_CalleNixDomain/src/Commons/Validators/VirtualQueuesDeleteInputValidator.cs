/*
 * Requires a virtual queue deletion request to carry a non-empty queue id.
 */
using FluentValidation;
using CalleNix.Domain.Models.VirtualQueues;

namespace CalleNix.Domain.Commons.Validators;

/// <inheritdoc />
public class VirtualQueuesDeleteInputValidator : AbstractValidator<VirtualQueuesDeleteInput>
{
    public VirtualQueuesDeleteInputValidator()
    {
        RuleFor(v => v.VirtualQueueId).NotEmpty();
    }
}
