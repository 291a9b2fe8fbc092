/*
 * Describes one printer: identity, network and driver details, capability flags, its port list,
 * and per-printer overrides. Several flags are computed from the port names, and the nullable
 * overrides keep "not set" distinct from an explicit value. Clone makes a deep copy through a JSON
 * round trip, and LoadUsbPrinterData overwrites the capability and identity fields with data read
 * from a USB device.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Text.Json;
using System.Text.Json.Serialization;
using CalleNix.Domain.Defaults;

namespace CalleNix.Domain.Models;

public class PrinterInfo: ICloneable
{
	public string PrinterName { get; set; } = string.Empty;
	public string Id { get; set; } = string.Empty;
	public string NetworkAddress { get; set; } = string.Empty;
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
	public List<string> Ports { get; set; } = new();
	public bool EnableSecurePrint { get; set; } = true;
	public bool IsCopier { get; set; }
	public bool IsScan { get; set; }
	public bool IsFax { get; set; }
	public bool IsColor { get; set; } = true;
	public bool IsDuplex { get; set; } = true;
	public bool IsLargeMedia { get; set; }
		
	/// <summary>
	/// True if any port name begins with "USB" in any letter case, e.g. "usb001"; an empty port
	/// list gives false.
	/// </summary>
	public bool IsUsb => Ports.Exists(p => p.StartsWith("USB", StringComparison.InvariantCultureIgnoreCase));
	/// <summary>
	/// Checks both retention-group prefixes from ServiceDefaults; unlike IsUsb, no ignore-case
	/// comparison is passed here.
	/// </summary>
	public bool IsReleaserGroup => Ports.Exists(p => p.StartsWith(ServiceDefaults.RetentionGroupPortPrefix) || p.StartsWith(ServiceDefaults.RetentionGroupPortDefaultPrefix));
	/// <summary>
	/// Matches "//smb/" anywhere in a port name, not only at its start.
	/// </summary>
	public bool IsSambaPrinter => Ports.Exists(p => p.Contains("//smb/"));
	/// <summary>
	/// Only NetworkAddress is checked, so an address that is only whitespace counts as no network
	/// port.
	/// </summary>
	public bool HasNetworkPort => !string.IsNullOrWhiteSpace(NetworkAddress);
	public bool DisableEcoToner { get; set; } = DefaultSettings.DisableEcoToner;
	/// <summary>
	/// In these nullable members, null means the printer sets no value; true, false or a number is
	/// an explicit setting.
	/// </summary>
	public bool? EnableAccounting { get; set; }
	public bool? DisableAdvancedPrintingFeatures { get; set; }
	public bool? EnableGrayscaleAsColor { get; set; }
	public bool? DisableDuplexAdjust { get; set; }
	public bool? ForcedOldPCLXLConversion { get; set; }
	public bool? RemoveWhitespaceEnabled { get; set; }
	public bool? EnableForceBlackonlyPjl { get; set; }
	public bool? ForcedPostscriptRasterConversion { get; set; }
	public int? TagBorderOffset { get; set; }
	public int? XLSInsertionMode { get; set; }
	public bool? InsertOnBlankPage { get; set; }
	public bool ConfigurePcl6SamsungDriver { get; set; } = DefaultSettings.ConfigurePcl6SamsungDriver;

	public bool? ForceMonoConversion { get; set; }
	public bool? ForceDuplexConversion { get; set; }
	public bool? DisableParser { get; set; }
	public bool? ForceSecurity { get; set; }
	public bool? DisableBiDirectional { get; set; }
	public PrinterType Type { get; set; } = PrinterType.Local;
	public CupsLocalQueueSettings CupsQueueSettings { get; set; } = new();

	/// <summary>
	/// The JSON round trip copies Ports and CupsQueueSettings with its lists rather than sharing
	/// them, and the computed port flags are recalculated from the copy.
	/// </summary>
	public object Clone()
	{
		return JsonSerializer.Deserialize<PrinterInfo>(JsonSerializer.Serialize(this)) ?? throw new JsonException("Error while cloning PrinterInfo");
	}

	/// <summary>
	/// Only null and empty are rejected, so an Id or PrinterName made only of whitespace still
	/// passes.
	/// </summary>
	public bool IsValid()
	{
		return !string.IsNullOrEmpty(Id) && !string.IsNullOrEmpty(PrinterName);
	}

	/// <summary>
	/// Copies ten capability and identity fields from the USB data and replaces the current values
	/// without conditions; ports, addresses, driver and the override flags are left unchanged.
	/// </summary>
	public void LoadUsbPrinterData(UsbPrinterData usbPrinterData)
	{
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
	}
}
