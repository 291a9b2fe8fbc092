/*
 * Printer kinds with values 1, 2 and 4; zero matches no kind.
 */
namespace CalleNix.Domain.Models;

public enum PrinterType
{
    Local = 1,
    Shared = 2,
    Network = 4,
}
