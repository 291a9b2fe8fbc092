/*
 * Carries optional mono and duplex conversion info for a pop-up; a side that is null is left out
 * of the JSON output.
 */
using System.Diagnostics.CodeAnalysis;
using System.Text.Json.Serialization;
using FluentValidation.Internal;

namespace CalleNix.Domain.Models;

[ExcludeFromCodeCoverage]
public class PopUpConversion
{
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public PopUpConversionInfo? Mono { get; set; }
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public PopUpConversionInfo? Duplex { get; set; }
}
