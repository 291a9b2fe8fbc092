/*
 * Holds the settings for one CUPS queue: what the device can do and its defaults (color on, 600
 * dpi, A4, no duplex), plus lists of option entries for grayscale, duplex and resolution. Each
 * list is created empty rather than left null, so callers can enumerate them without null checks.
 */
using System.Collections.Generic;
using CalleNix.Domain.Models.ParserModels;

namespace CalleNix.Domain.Models;

public class CupsLocalQueueSettings
{
    public bool IsColorDevice { get; set; } = true;
    public bool IsColorByDefault { get; set; } = true;
    public int DefaultDpi { get; set; } = 600;
    public PaperKind DefaultPaperSize { get; set; } = PaperKind.A4;
    public bool IsDuplexByDefault { get; set; }
    public List<CupsQueueSettings> GrayscaleOptions { get; set; } = new();
    public List<CupsQueueSettings> DuplexOptions { get; set; } = new();
    public List<CupsLocalQueueDpiSettings> DpiOptions { get; set; } = new();
}

public class CupsQueueSettings
{
    public string Keys { get; set; } = string.Empty;
    public string Options { get; set; } = string.Empty;
    public string ConversionKeyCommand { get; set; } = string.Empty;
    public string ConversionValueCommand { get; set; } = string.Empty;
}

public class CupsLocalQueueDpiSettings
{
    public string Key { get; set; } = string.Empty;
    public string Options { get; set; } = string.Empty;
    /// <summary>
    /// An entry that is never given a value keeps 150, which differs from DefaultDpi's 600.
    /// </summary>
    public int Dpi { get; set; } = 150;
}
