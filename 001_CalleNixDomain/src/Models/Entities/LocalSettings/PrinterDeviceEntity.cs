/*
 * Stores one printer's identity, hardware capabilities and per-printer processing options as a
 * database entity. CreateCache flattens the stored values together with the live system queue
 * details from SystemPrintQueueInfo into a PrinterInfo. LoadUsbPrinterData overwrites the
 * hardware-description fields with values read over USB. Nullable options keep null apart from
 * false, and CreateCache copies them unchanged, so null reaches PrinterInfo as null.
 */
using System.ComponentModel.DataAnnotations.Schema;
using CalleNix.Domain.Defaults;

namespace CalleNix.Domain.Models.Entities.LocalSettings;

public class PrinterDeviceEntity
{
    /// <summary>
    /// The database assigns the key on insert; init blocks later changes in code.
    /// </summary>
    [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
    public int Id { get; init; }
    public required string Name { get; init; }
    public string NetworkAddress { get; set; } = string.Empty;
    public string MacAddress { get; set; } = string.Empty;
    public string Manufacturer { get; set; } = string.Empty;
    public string Model { get; set; } = string.Empty;
    public string Firmware { get; set; } = string.Empty;
    public string SerialNumber { get; set; } = string.Empty;
    public string ForceColor { get; set; } = string.Empty;
    /// <summary>
    /// Secure print, color and duplex default to enabled; the other capability flags default to
    /// false.
    /// </summary>
    public bool EnableSecurePrint { get; set; } = true;
    public bool IsColor { get; set; } = true;    
    public bool IsDuplex { get; set; } = true;
    public bool IsCopier { get; set; }
    public bool IsScan { get; set; }
    public bool IsFax { get; set; }
    public bool IsLargeMedia { get; set; }    
    public bool DisableEcoToner { get; set; } = DefaultSettings.DisableEcoToner;
    public bool ConfigurePcl6SamsungDriver { get; set; } = DefaultSettings.ConfigurePcl6SamsungDriver;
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
    /// Being required, every object initializer must still set CheckSum; the empty-string
    /// initializer does not satisfy that rule.
    /// </summary>
    public required string CheckSum { get; set; } = string.Empty;
    public PrinterType Type { get; set; } = PrinterType.Local;
    /// <summary>
    /// DateTime.MinValue marks a printer that has never been synced.
    /// </summary>
    public DateTime LastSync { get; set; } = DateTime.MinValue;
    public DateTime LastUsbSync { get; set; } = DateTime.MinValue;
    /// <summary>
    /// Not persisted, so an entity read from the database holds only what a caller assigned here;
    /// CreateCache reads six members from it.
    /// </summary>
    [NotMapped] public EnumeratedPrinter SystemPrintQueueInfo { get; set; }
    
    /// <summary>
    /// Builds a new PrinterInfo on every call, turning the integer Id into text (for example 7
    /// becomes "7"). The ports, driver, spool directory, share name, separator file and CUPS
    /// settings come from SystemPrintQueueInfo, which must be assigned first.
    /// </summary>
    public PrinterInfo CreateCache() => new()
        {
            Id = Id.ToString(),
            PrinterName = Name,
            NetworkAddress = NetworkAddress,
            SerialNumber = SerialNumber,
            DisableBiDirectional = DisableBiDirectional,
            DisableDuplexAdjust = DisableDuplexAdjust,
            DisableEcoToner = DisableEcoToner,
            DisableParser = DisableParser,
            EnableAccounting = EnableAccounting,
            XLSInsertionMode = XLSInsertionMode,
            EnableGrayscaleAsColor = EnableGrayscaleAsColor,
            EnableForceBlackonlyPjl = EnableForceBlackonlyPjl,
            EnableSecurePrint = EnableSecurePrint,
            ConfigurePcl6SamsungDriver = ConfigurePcl6SamsungDriver,
            DisableAdvancedPrintingFeatures = DisableAdvancedPrintingFeatures,
            ForceColor = ForceColor,
            ForcedOldPCLXLConversion = ForcedOldPCLXLConversion,
            ForcedPostscriptRasterConversion = ForcedPostscriptRasterConversion,
            ForceDuplexConversion = ForceDuplexConversion,
            ForceMonoConversion = ForceMonoConversion,
            Firmware = Firmware,
            ForceSecurity = ForceSecurity,
            IsColor = IsColor,
            IsCopier = IsCopier,
            IsDuplex = IsDuplex,
            IsFax = IsFax,
            IsLargeMedia = IsLargeMedia,
            IsScan = IsScan,
            MacAddress = MacAddress,
            Manufacturer = Manufacturer,
            InsertOnBlankPage = InsertOnBlankPage,
            Model = Model,
            RemoveWhitespaceEnabled = RemoveWhitespaceEnabled,
            TagBorderOffset = TagBorderOffset,
            Type = Type,
            Ports = SystemPrintQueueInfo.Ports,
            Driver = SystemPrintQueueInfo.Driver,
            SpoolDir = SystemPrintQueueInfo.SpoolDir,
            ShareName = SystemPrintQueueInfo.ShareName,
            SeparatorFile = SystemPrintQueueInfo.SeparatorFile,
            CupsQueueSettings = SystemPrintQueueInfo.CupsQueueSettings
        };
    
    /// <summary>
    /// Overwrites six capability flags plus firmware, manufacturer, serial number and model. It
    /// leaves name, addresses, option flags, CheckSum and both sync timestamps as they are.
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
