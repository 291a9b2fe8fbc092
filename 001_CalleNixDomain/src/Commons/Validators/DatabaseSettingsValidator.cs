using FluentValidation;
using CalleNix.Domain.Models.Settings;

namespace CalleNix.Domain.Commons.Validators;

/// <inheritdoc />
public class DatabaseSettingsValidator : AbstractValidator<DatabaseSettingsApiInput>
{
    public DatabaseSettingsValidator()
    {
        RuleFor(d => d).NotNull();

        // A null field keeps the current setting, so every field is optional; a field that is sent
        // must be usable in the connection string. Whitespace counts as empty.
        When(d => d.Host is not null, () => RuleFor(d => d.Host).NotEmpty());
        When(d => d.Port.HasValue, () => RuleFor(d => d.Port).InclusiveBetween(1, 65535));
        When(d => d.Name is not null, () => RuleFor(d => d.Name).NotEmpty());
        When(d => d.Username is not null, () => RuleFor(d => d.Username).NotEmpty());

        // The password has no rule: a blank password keeps the stored one.
    }
}
