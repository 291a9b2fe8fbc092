/*
 * Pairs a rule type with a pattern string that defaults to empty.
 */
namespace CalleNix.Domain.Models;

#nullable disable

public class IgnoredPrinterRule
{
    public IgnoredPrinterRuleType   Type {get;set;}
    public string                   Pattern {get;set;} = string.Empty;
}
