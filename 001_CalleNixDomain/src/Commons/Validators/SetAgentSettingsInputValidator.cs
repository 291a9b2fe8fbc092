using FluentValidation;
using CalleNix.Domain.Models;
using CalleNix.Domain.Models.Settings;
using System.Text.Json;

namespace CalleNix.Domain.Commons.Validators;

/// <inheritdoc />
public class SetAgentSettingsInputValidator : AbstractValidator<SetAgentSettingsInput>
{
    public SetAgentSettingsInputValidator()
    {
        RuleFor(s => s).NotNull();

        // The key must name an AgentSettings property, matched case-sensitively as the settings
        // service does.
        RuleFor(s => s.Key)
            .Cascade(CascadeMode.Stop)
            .NotEmpty()
            .Must(key => GetSettingType(key) != null)
            .WithMessage("Setting '{PropertyValue}' does not exist");

        // The value is checked only for a known key, against that setting's type.
        When(
            s => GetSettingType(s.Key) != null,
            () =>
            {
                RuleFor(s => s.Value)
                    .Must((s, value) => CanConvert(GetSettingType(s.Key)!, value))
                    .WithMessage(s => $"Value is not valid for setting '{s.Key}'");
            }
        );
    }

    /// <summary>
    /// Null when no property has that name. A nullable property gives its underlying type, so an
    /// int? setting takes an int.
    /// </summary>
    private static Type? GetSettingType(string? key)
    {
        var property = typeof(AgentSettings).GetProperties().FirstOrDefault(p => p.Name == key);
        if (property == null)
            return null;

        return Nullable.GetUnderlyingType(property.PropertyType) ?? property.PropertyType;
    }

    /// <summary>
    /// Must accept exactly what AgentSettingsService converts before writing a setting; a null
    /// value converts to no type.
    /// </summary>
    private static bool CanConvert(Type type, string? value)
    {
        if (value == null)
            return false;

        // The service stores enums as their int value.
        if (type.IsEnum)
            return Enum.GetUnderlyingType(type) == typeof(int) && Enum.TryParse(type, value, out _);

        var typeCode = Type.GetTypeCode(type);
        var unquoted = value.Replace("\"", "").Replace("'", "");

        switch (typeCode)
        {
            case TypeCode.Boolean:
                // Numbers count as booleans; otherwise only "true" or "false" in any case.
                var lower = unquoted.ToLower();
                if (int.TryParse(lower, out _))
                    return true;
                try
                {
                    JsonSerializer.Deserialize<bool>(lower);
                    return true;
                }
                catch
                {
                    return false;
                }
            case TypeCode.Int32:
                return int.TryParse(unquoted, out _);
            case TypeCode.String:
                return true;
            case TypeCode.Object:
                // Every Object-coded setting is read as an absolute Uri.
                return Uri.TryCreate(value, UriKind.Absolute, out _);
            default:
                return false;
        }
    }
}
