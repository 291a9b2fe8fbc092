namespace CalleNix.Domain.Models;
/// <summary>
/// Tells which printer fields an ignore rule checks.
/// </summary>
public enum IgnoredPrinterRuleType
{
    /// <summary>
    /// Default value
    /// </summary>
    Both,
    /// <summary>
    /// Check Port OR Driver
    /// </summary>
    PortOrDriver,
    /// <summary>
    /// Check Model OR Manufacturer
    /// </summary>
    ModelOrManufacturer
}
