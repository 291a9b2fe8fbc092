/*
 * Result holder for a CUPS job with one Cancel flag, false by default.
 */
using System.Diagnostics.CodeAnalysis;

namespace CalleNix.Domain.Models;

[ExcludeFromCodeCoverage]
public class CupsJobResult
{
    public bool Cancel { get; set; }
}
