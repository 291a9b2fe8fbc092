using FluentValidation;
using CalleNix.Domain.Models.Settings;

namespace CalleNix.Domain.Commons.Validators;

/// <inheritdoc />
public class CertificateSettingsValidator : AbstractValidator<CertificateSettings>
{
    public CertificateSettingsValidator()
    {
        RuleFor(c => c).NotNull();
        // Only a path is required here. Whether the file exists, ends in .pfx and opens with the
        // password is checked by the certificate service, which reports its own error codes.
        RuleFor(c => c.CertificatePath).NotEmpty();
        // The password has no rule: a certificate without a password is imported with null.
    }
}
