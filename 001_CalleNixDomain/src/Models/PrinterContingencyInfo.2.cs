/*
 * Records a contingency printer's name and address; LastUse starts at DateTime.MinValue.
 */
using System;
using System.Diagnostics.CodeAnalysis;

namespace CalleNix.Domain.Models;

public class PrinterContingencyInfo
{
	public DateTime LastUse { get; set; } = DateTime.MinValue;
	public string Name { get; set; } = string.Empty;
	public string Address { get; set; } = string.Empty;
}
