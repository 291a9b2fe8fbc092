/*
 * Names a contingency printer with its address and the time it was last used, which starts at
 * DateTime.MinValue.
 */
using System;

namespace CalleNix.Domain.Models;

public class PrinterContingencyInfo
{
    public string Name { get; set; } = string.Empty;
    public DateTime LastUse { get; set; } = DateTime.MinValue;
    public string Address { get; set; } = string.Empty;
}
