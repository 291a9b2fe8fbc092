/*
 * Targets one printer by id with a nullable boolean setting value.
 */
namespace CalleNix.Domain.Models;

public class PrintQueuesSetSettingInput
{
    public string PrinterId { get; set; } = string.Empty;

    public bool? Value { get; set; }
}
