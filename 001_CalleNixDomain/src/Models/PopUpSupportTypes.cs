/*
 * Defines small sections attached to pop-up input: an optional flag for secure print, quota
 * figures for money, color, mono and pages held as doubles, and an optional flag for conversion.
 */
using System.Diagnostics.CodeAnalysis;

namespace CalleNix.Domain.Models;

#nullable disable

public class PopUpSecurePrint
{
    public bool     Optional {get;set;}
}

[ExcludeFromCodeCoverage]
public class PopUpQuotasInfo
{
    public double   Money {get;set;}
    public double   Color {get;set;}
    public double   Mono {get;set;}
    public double   Pages {get;set;}
}

[ExcludeFromCodeCoverage]
public class PopUpConversionInfo
{
    public bool     Optional {get;set;}
}
