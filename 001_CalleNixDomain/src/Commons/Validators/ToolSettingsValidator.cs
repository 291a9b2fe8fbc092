/*
 * Defines the rules a ToolSettings object must meet: a releaser address that is either unset or an
 * absolute URI, set feature flags and trace path, a defined trace level, and a token expiration
 * time of zero or more.
 */
using FluentValidation;
using CalleNix.Domain.Models.Settings;

namespace CalleNix.Domain.Commons.Validators;

/// <inheritdoc />
public class ToolSettingsValidator : AbstractValidator<ToolSettings>
{
    /// <inheritdoc />
    public ToolSettingsValidator()
    {
        // The rule runs only when the address is set, so null or empty passes, while
        // "relative/path" fails because an absolute URI is required.
        When(
            t => !string.IsNullOrEmpty(t.ReleaserAddress),
            () =>
            {
                RuleFor(t => t.ReleaserAddress)
                    .Must(uri => Uri.TryCreate(uri, UriKind.Absolute, out _));
            }
        );

        RuleFor(t => t.EnableRetainOrPrint)
            .NotNull();

        RuleFor(t => t.EnableSecurePrint)
            .NotNull();

        RuleFor(t => t.EnableCloudBasedRelease)
            .NotNull();

        RuleFor(t => t.TracePath)
            .NotNull();

        RuleFor(t => t.TraceLevel)
            .IsInEnum();

        RuleFor(t => t.TokenExpirationTime)
            .NotNull()
            .GreaterThanOrEqualTo(0);

    }
}
