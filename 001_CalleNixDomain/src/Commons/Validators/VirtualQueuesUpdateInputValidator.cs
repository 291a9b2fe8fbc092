/*
 * Requires an update to name a non-empty virtual queue id and a non-empty real queue name of at
 * most 255 characters.
 */
using FluentValidation;
using CalleNix.Domain.Models.VirtualQueues;

namespace CalleNix.Domain.Commons.Validators;

/// <inheritdoc />
public class VirtualQueuesUpdateInputValidator : AbstractValidator<VirtualQueuesUpdateInput>
{
    public VirtualQueuesUpdateInputValidator()
    {
        RuleFor(v => v.VirtualQueueId).NotEmpty();
        RuleFor(v => v.RealQueueName).NotEmpty().MaximumLength(255);
    }
}
