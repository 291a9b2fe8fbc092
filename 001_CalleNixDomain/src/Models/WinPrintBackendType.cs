/*
 * Windows print backend kinds, with WindowNotify as the zero default.
 */
namespace CalleNix.Domain.Models;

public enum WinPrintBackendType
{
    WindowNotify,
    PrintProcessor,
    Localspl
}
