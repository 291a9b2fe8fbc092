/*
 * Identifies the print system, with Cups as the zero default.
 */
namespace CalleNix.Domain.Models;

public enum PrintSystem
{
    Cups,
    WinSpool,
    Unknown
}
