/*
 * Checks that a token's claim set is present and non-empty and includes claims of type
 * VirtualQueueId, TokenId and PublicAddress.
 */
using FluentValidation;
using System.Security.Claims;

namespace CalleNix.Domain.Commons.Validators;

/// <inheritdoc />
public class VirtualQueueJwtTokenValidator : AbstractValidator<IEnumerable<Claim>>
{
    public VirtualQueueJwtTokenValidator()
    {
        RuleFor(j => j)
            .NotNull()
            .NotEmpty();
        // Claim types are compared case-sensitively, so "virtualqueueid" fails; each missing claim
        // fails its own rule and reports its own message.
        RuleFor(j => j)
            .Must(j => j.Any(c => c.Type == "VirtualQueueId"))
            .WithMessage("Claim VirtualQueueId is required");
        RuleFor(j => j)
            .Must(j => j.Any(c => c.Type == "TokenId"))
            .WithMessage("Claim TokenId is required");
        RuleFor(j => j)
            .Must(j => j.Any(c => c.Type == "PublicAddress"))
            .WithMessage("Claim PublicAddress is required");
    }
}
