/*
 * Requires create input to name both the real queue and the virtual queue, each non-empty and at
 * most 255 characters, so 256 fails.
 */
using FluentValidation;
using CalleNix.Domain.Models.VirtualQueues;

namespace CalleNix.Domain.Commons.Validators;

/// <inheritdoc />
public class VirtualQueuesCreateInputValidator : AbstractValidator<VirtualQueuesCreateInput>
{
    public VirtualQueuesCreateInputValidator()
    {
        RuleFor(v => v.RealQueueName).NotEmpty().MaximumLength(255);
        RuleFor(v => v.VirtualQueueName).NotEmpty().MaximumLength(255);
    }
}
