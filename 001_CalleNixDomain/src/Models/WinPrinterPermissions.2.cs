/*
 * Printer right flags use bits 4 and 8, which do not overlap the print server bits 1 and 2.
 */
using System;

namespace CalleNix.Domain.Models;

[Flags]
public enum WinPrinterPermissions
{
    Administer = 0x00000004,
    Use = 0x00000008
}
