/*
 * Carries a printer query by address name and the list of printers the host returns for it.
 */
using System.Diagnostics.CodeAnalysis;

namespace CalleNix.Domain.Models;

#nullable disable

[ExcludeFromCodeCoverage]
public class HostGetPrintersResult
{
    public List<HostFoundPrinters> FoundPrinters {get;set;} = new();
}

[ExcludeFromCodeCoverage]
public class HostGetPrintersQuery
{
    public string AddressName {get;set;} = string.Empty;
}
