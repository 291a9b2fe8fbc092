/*
 * Include or exclude mode for session memory, with Exclude as the zero default.
 */
namespace CalleNix.Domain.Models;

public enum MemorySessionTypes
{
    Exclude = 0,
    Include = 1
}
