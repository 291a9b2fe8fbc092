/*
 * Holds the CUPS settings for one local queue: whether it defaults to duplex or color, whether the
 * device prints color, its default DPI and paper size, plus lists of option entries for grayscale,
 * duplex and resolution. Each PrinterInfo owns one instance through its CupsQueueSettings
 * property.
 */
using System.Collections.Generic;
using CalleNix.Domain.Models.ParserModels;

namespace CalleNix.Domain.Models;

public class CupsLocalQueueSettings
{
    public bool IsDuplexByDefault { get; set; } = false;
    public bool IsColorByDefault { get; set; } = true;
    public bool IsColorDevice { get; set; } = true;
    public int DefaultDpi { get; set; } = 600;
    public PaperKind DefaultPaperSize { get; set; } = PaperKind.A4;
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
    /// Each DPI entry starts at 150, separate from the queue-level DefaultDpi of 600.
    /// </summary>
    public int Dpi { get; set; } = 150;
}
