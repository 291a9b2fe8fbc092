/*
 * Defines USB printer data: capability flags, identification strings, and lists of counter and
 * supply readings. The counter and supply readings keep every value, including times and numbers,
 * as strings, so any parsing is left to code that reads them.
 */
using System.ComponentModel.DataAnnotations;

namespace CalleNix.Domain.Models;
public class UsbPrinterData
{
    [Required]
    public bool IsCopier { get; set; } = false;
    [Required]
    public bool IsFax { get; set; } = false;
    [Required]
    public bool IsScan { get; set; } = false;
    [Required]
    public bool IsLargeMedia { get; set; } = false;
    /// <summary>
    /// IsColor and IsDuplex start as true, unlike the other capability flags, so an object built
    /// without setting them reports color and duplex support.
    /// </summary>
    [Required]
    public bool IsColor { get; set; } = true;
    [Required]
    public bool IsDuplex { get; set; } = true;
    [Required]
    public string Firmware { get; set; } = string.Empty;
    [Required]
    public string Manufacturer { get; set; } = string.Empty;
    [Required]
    public string Model { get; set; } = string.Empty;
    [Required]
    public string PortName { get; set; } = string.Empty;
    [Required]
    public string QueueName { get; set; } = string.Empty;
    [Required]
    public string SerialNumber { get; set; } = string.Empty;

    /// <summary>
    /// RequiredAttribute only fails on null, so the empty-list defaults satisfy it and a list with
    /// no items still passes validation.
    /// </summary>
    [Required]
    public List<UsbCounter> Counters { get; set; } = [];

    [Required]
    public List<UsbSupply> Supplies { get; set; } = [];
}

public class UsbCounter
{
    /// <summary>
    /// The read time and counts are raw strings; no format or numeric range is checked here.
    /// </summary>
    public string DateTimeRead { get; set; } = string.Empty;
    public string Type { get; set; } = string.Empty;
    public string Number { get; set; } = string.Empty;
    public string NumberBlack { get; set; } = string.Empty;
    public string NumberColor { get; set; } = string.Empty;

}

public class UsbSupply
{
    public string DateTimeRead { get; set; } = string.Empty;
    public string ColorType { get; set; } = string.Empty;
    public string MaxCapacity { get; set; } = string.Empty;
    public string ModelName { get; set; } = string.Empty;
    public string PartNumber { get; set; } = string.Empty;
    public string SerialNumber { get; set; } = string.Empty;
    public string StatusPercent { get; set; } = string.Empty;
    public string Type { get; set; } = string.Empty;
}
