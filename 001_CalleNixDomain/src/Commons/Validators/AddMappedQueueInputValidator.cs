using FluentValidation;
using CalleNix.Domain.Models.VirtualQueues;

namespace CalleNix.Domain.Commons.Validators;

/// <inheritdoc />
public class AddMappedQueueInputValidator : AbstractValidator<AddMappedQueueInput>
{
    public AddMappedQueueInputValidator()
    {
        RuleFor(v => v).NotNull();
        // Only presence is checked here; the controller parses the token and checks its expiry and
        // claims afterwards.
        RuleFor(v => v.VirtualQueueToken).NotEmpty();
        // The name is read only when an existing queue is used. A new queue takes its name from the
        // server's claim, so an empty QueueName passes in that case.
        When(
            v => v.UseExistentQueue,
            () =>
            {
                RuleFor(v => v.QueueName).NotEmpty();
            }
        );
    }
}
