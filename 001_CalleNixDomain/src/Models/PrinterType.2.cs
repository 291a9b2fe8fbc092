/*
 * Printer kinds as distinct bit values 1, 2 and 4, declared without the Flags attribute.
 */
namespace CalleNix.Domain.Models;

public enum PrinterType
{
    Local = 0x00000001,
    Shared = 0x00000002,
    Network = 0x00000004,
}
