/*
 * Describes one printer queue: identity, driver and spool data, capability flags, nullable
 * per-printer overrides, ports, sync times, CUPS queue settings, and USB counters and supplies.
 * Clone copies it through a JSON round trip. IsValid checks the two identifying strings.
 * LoadUsbPrinterData overwrites hardware details from a USB probe and records LastUsbSync. IsUsb
 * and IsReleaserGroup are worked out from Ports each time they are read.
 */
using System;
using System.Collections.Generic;
using System.Text.Json;

namespace CalleNix.Domain.Models;

public class PrinterInfo
 : ICloneable
{
	public string PrinterName { get; set; } = string.Empty;
	public string Id { get; set; } = string.Empty;
	public string MacAddress { get; set; } = string.Empty;
	public string Manufacturer { get; set; } = string.Empty;
	public string Model { get; set; } = string.Empty;
	public string SerialNumber { get; set; } = string.Empty;
	public string Driver { get; set; } = string.Empty;
	public string ShareName { get; set; } = string.Empty;
	public string SpoolDir { get; set; } = string.Empty;
	public string SeparatorFile { get; set; } = string.Empty;
	public string ForceColor { get; set; } = string.Empty;
	public string Firmware { get; set; } = string.Empty;
	public TcpIpPrinterPort TcpIpPort { get; set; }
	public bool IsCopier { get; set; }
	public bool IsScan { get; set; }
	public bool IsFax { get; set; }
	public bool IsLargeMedia { get; set; }
    /// <summary>
    /// True for any port name that starts with USB in any letter case; an empty Ports list gives
    /// false.
    /// </summary>
    public bool IsUsb => Ports.Exists(p => p.StartsWith("USB", StringComparison.InvariantCultureIgnoreCase));

    /// <summary>
    /// Unlike IsUsb, this prefix test is case-sensitive and culture-sensitive, since no
    /// StringComparison is passed.
    /// </summary>
    public bool IsReleaserGroup => Ports.Exists(p => p.StartsWith("TORRELIO_"));

	/// <summary>
	/// A null override means this printer sets no value of its own for that setting.
	/// </summary>
	public bool? EnableAccounting { get; set; }

	public bool? DisableAdvancedPrintingFeatures { get; set; }

	public bool? EnableGrayscaleAsColor { get; set; }

	public bool? DisableDuplexAdjust { get; set; }

	public bool? ForcedOldPCLXLConversion { get; set; }

	public bool? RemoveWhitespaceEnabled { get; set; }

	public bool? EnableForceBlackonlyPjl { get; set; }

	public bool? ForcedPostscriptRasterConversion { get; set; }

	public bool? InsertOnBlankPage { get; set; }

	public bool? ForceMonoConversion { get; set; }

	public bool? ForceDuplexConversion { get; set; }

	public bool? DisableParser { get; set; }

	public bool? ForceSecurity { get; set; }

	public bool? DisableBiDirectional { get; set; }

	public int? TagBorderOffset { get; set; }

	public int? XLSInsertionMode { get; set; }

	/// <summary>
	/// Secure print, color and duplex capability all start true; LoadUsbPrinterData can later
	/// overwrite color and duplex.
	/// </summary>
	public bool EnableSecurePrint { get; set; } = true;
	public bool IsColor { get; set; } = true;
	public bool IsDuplex { get; set; } = true;
    public bool DisableEcoToner { get; set; } = Defaults.DefaultSettings.DisableEcoToner;
    public bool ConfigurePcl6SamsungDriver { get; set; } = Defaults.DefaultSettings.ConfigurePcl6SamsungDriver;
    public PrinterType Type { get; set; } = PrinterType.Local;
	public List<string> Ports { get; set; } = new List<string>();

	public DateTime LastSync { get; set; } = DateTime.MinValue;
	public DateTime LastUsbSync { get; set; } = DateTime.MinValue;
    public Uri DeviceUri { get; set; }

    public CupsLocalQueueSettings CupsQueueSettings { get; set; } = new();
    
    public List<UsbCounter> Counters { get; set; } = [];
    
    public List<UsbSupply> Supplies { get; set; } = [];
    

    public object Clone()
    {
        // Deep copy through a JSON round trip. IsUsb and IsReleaserGroup have no setter, so they
        // are worked out again from the copied Ports. A null result throws a JsonException.
        PrinterInfo clonedPrinter = JsonSerializer.Deserialize<PrinterInfo>(JsonSerializer.Serialize(this));

        return clonedPrinter ?? throw new JsonException("Error while cloning PrinterInfo");
    }

    public bool IsValid()
    {
        // Both Id and PrinterName must be non-empty; if either is null or empty, the printer is
        // invalid.
        if (string.IsNullOrEmpty(Id))
            return false;

        return !string.IsNullOrEmpty(PrinterName);
    }
    
    /// <summary>
    /// A null argument throws a NullReferenceException. Supplies and Counters take the probe's own
    /// list instances, so both objects see any later change to those lists. LastUsbSync is set in
    /// local time.
    /// </summary>
    public void LoadUsbPrinterData(UsbPrinterData usbPrinterData)
    {
        //Printer
        IsColor = usbPrinterData.IsColor;
        IsCopier = usbPrinterData.IsCopier;
        IsDuplex = usbPrinterData.IsDuplex;
        IsFax = usbPrinterData.IsFax;
        IsScan = usbPrinterData.IsScan;
        IsLargeMedia = usbPrinterData.IsLargeMedia;
        Firmware = usbPrinterData.Firmware;
        Manufacturer = usbPrinterData.Manufacturer;
        SerialNumber = usbPrinterData.SerialNumber;
        Model = usbPrinterData.Model;
        
        //Supplies
        Supplies = usbPrinterData.Supplies;
        
        //Counters
        Counters = usbPrinterData.Counters;
        
        //Save Time
        LastUsbSync = DateTime.Now;
    }
}
