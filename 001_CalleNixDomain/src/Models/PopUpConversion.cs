/*
 * Pairs optional mono and duplex conversion details; System.Text.Json leaves either one out of its
 * output while it is null.
 */
using System.Diagnostics.CodeAnalysis;
using System.Text.Json.Serialization;

namespace CalleNix.Domain.Models;

[ExcludeFromCodeCoverage]
public class PopUpConversion
{
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public PopUpConversionInfo Mono { get; set; }

    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public PopUpConversionInfo Duplex { get; set; }
}
