/*
 * Flag bits 1 and 2 for print server rights, which can be combined with bitwise OR.
 */
using System;

namespace CalleNix.Domain.Models;

[Flags]
public enum WinPrintServerPermissions
{
    Administer = 0x00000001,
    Use = 0x00000002,
}
