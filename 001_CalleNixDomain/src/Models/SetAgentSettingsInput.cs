/*
 * A setting key with an optional value; Value defaults empty but accepts null.
 */
namespace CalleNix.Domain.Models;

public class SetAgentSettingsInput
{
    public string Key { get; set; } = string.Empty;
    public string? Value { get; set; } = string.Empty;
}
