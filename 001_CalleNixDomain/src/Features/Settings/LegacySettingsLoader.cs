/*
 * Migrates settings from an older installation's registry values into the current configuration,
 * once per machine and once per printer. Machine-level values are collected as renamed parameters.
 * The host and releaser addresses are rebuilt as https URLs, and secure-print flags are merged
 * into the tool settings JSON file. The parameters are then handed to the tool-parameters feature.
 * A marker value written after a successful run stops later runs, while printer-level values are
 * copied straight onto a PrinterInfo under their own per-printer marker.
 */
using System;
using System.Collections.Generic;
using System.Text.Json;
using System.Text.Json.Nodes;
using CalleNix.Domain.Commons;
using CalleNix.Domain.Defaults;
using CalleNix.Domain.ExternalServices.WinRegistry;
using CalleNix.Domain.Models;
using CalleNix.Domain.Models.Settings.Host;
using Serilog;

namespace CalleNix.Domain.Features.Settings;

[System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
public class LegacySettingsLoader : ILegacySettingsLoader
{
    /// <summary>
    /// Name of the marker value. The same name is used under the agent registry key and in each
    /// printer's registry values.
    /// </summary>
    private const string legacySettingsKey = "TORRELIOLegacySettingsLoaded";
    private readonly IRegistryHelper registryHelper;
    /// <summary>
    /// Receives the collected parameter list at the end of a migration.
    /// </summary>
    private readonly IToolParametersFeature toolParametersFeature;
    private readonly IFileSystem fileSystem;
    private readonly IFile file;
    private readonly IWinPrinterRegistry winPrinterRegistry;

    /// <summary>
    /// Shared indented serializer options for rewriting the tool settings file.
    /// </summary>
    private static readonly JsonSerializerOptions jsonOptions = new JsonSerializerOptions
    {
        WriteIndented = true,
    };

    public LegacySettingsLoader(IRegistryHelper registryHelper, IToolParametersFeature toolParametersFeature, IFileSystem fileSystem, IFile file, IWinPrinterRegistry winPrinterRegistry)
    {
        this.toolParametersFeature = toolParametersFeature;
        this.fileSystem = fileSystem;
        this.file = file;
        this.winPrinterRegistry = winPrinterRegistry;
        this.registryHelper = registryHelper;
    }

    /// <summary>
    /// Any exception before the marker is written skips the marker, so the whole migration is
    /// retried on the next call. The catch keeps failures from reaching the caller.
    /// </summary>
    public void LoadLegacySettings()
    {
        try
        {
            if (!ShouldLoad())
            {
                return;
            }

            // Each call maps an old registry value name to the parameter name the current settings
            // use. Values are passed on as the raw registry strings, and blank or missing values
            // are simply not added.
            List<Parameter> parameters = new List<Parameter>();
            LoadLegacySetting("Workfolder", "Workfolder", parameters);
            LoadLegacySetting("TimeUpdatePerfis", "ProfileTimeUpdate", parameters);
            LoadLegacySetting("PopUpExpiration", "PopUpExpiration", parameters);
            LoadLegacySetting("AuthenticationExceptionList", "AuthenticationExceptionList", parameters);
            LoadLegacySetting("AllowChangeJobTitle", "AllowJobTitleChange", parameters);
            LoadLegacySetting("DisabledDriverList", "DisabledDriverList", parameters);
            LoadLegacySetting("EnabledDriverList", "EnabledDriverList", parameters);
            LoadLegacySetting("ReleaserOffline", "ReleaserOffline", parameters);
            LoadLegacySetting("SaveSpool", "SaveSpool", parameters);
            LoadLegacySetting("EnableLocalForceAutentication", "ForceLocalAuthentication", parameters);
            LoadLegacySetting("SecurePrintDisabledUserList", "LocalSecurePrintExceptionList", parameters);
            LoadLegacySetting("BlockCopies", "BlockCopies", parameters);
            LoadLegacySetting("BlockDuplicateJobs", "BlockDuplicateJobs", parameters);
            LoadLegacySetting("HttpTimeout", "HttpTimeout", parameters);
            LoadLegacySetting("TagBorderOffset", "TagBorderOffset", parameters);
            LoadLegacySetting("RemoveWhitespaceEnabled", "RemoveWhitespaceEnabled", parameters);
            LoadLegacySetting("InsertOnBlankPage", "InsertOnBlankPage", parameters);
            LoadLegacySetting("XLSInsertionMode", "XLSInsertionMode", parameters);
            LoadLegacySetting("EliminateLastBlankPage", "EliminateLastBlankPage", parameters);
            LoadLegacySetting("DisableDuplexAdjust", "DisableDuplexAdjust", parameters);
            LoadLegacySetting("EnableLargePaper", "EnableLargePaper", parameters);
            LoadLegacySetting("DisableLocalUSBCommunication", "DisableLocalUSBCommunication", parameters);
            LoadLegacySetting("InventoryFailTimeUpdate", "InventoryFailTimeUpdate", parameters);
            LoadLegacySetting("DisableAdvancedPrintingFeatures", "DisableAdvancedPrintingFeatures", parameters);
            LoadLegacySetting("ForcedPostscriptRasterConversion", "ForcedPostscriptRasterConversion", parameters);
            LoadLegacySetting("DisableDailyNpl", "DisableDailyNpl", parameters);
            LoadLegacySetting("DisableLogicAccounting", "DisableLogicAccounting", parameters);
            LoadLegacySetting("EcoTonerTimeout", "EcoTonerTimeout", parameters);
            LoadLegacySetting("EnableGrayscaleAsColor", "EnableGrayscaleAsColor", parameters);
            LoadLegacySetting("EnableForceBlackonlyPjl", "EnableForceBlackonlyPjl", parameters);
            LoadLegacySetting("AllowPinAuthentication", "UsePinAuthentication", parameters);
            LoadLegacySetting("ShowCostReleaserPrint", "ShowCostReleaserPrint", parameters);
            LoadLegacySetting("DisableAccounts", "DisableAccounting", parameters);
            LoadLegacySetting("ScheduledInventory", "ScheduledInventory", parameters);
            LoadLegacySetting("ForcedOldPCLXLConversion", "ForcedOldPCLXLConversion", parameters);
            LoadLegacySetting("NPLBackup", "NPLBackup", parameters);
            LoadLegacySetting("SNMPQueryInterval", "SNMPQueryInterval", parameters);
            LoadLegacySetting("SecurePrintMonitorTime", "SecurePrintMonitorTime", parameters);
            LoadLegacySetting("EnableCopyInfo", "EnableCopyInfo", parameters);
            LoadLegacySetting("DisableParser", "DisableParser", parameters);
            LoadLegacySetting("DisableBiDirectional", "DisableBiDirectional", parameters);
            LoadLegacySetting("MaxTimeAnalyzeFile", "MaxTimeAnalyzeFile", parameters);

            // The tool settings file is rewritten before the parameters are applied. Its own
            // errors are caught inside, so they do not stop the migration.
            LoadLegacyHostAddress(parameters);
            LoadLegacyToolSettings();

            toolParametersFeature.ExecuteFeature(parameters);
            // The marker is set only after the parameters were applied without throwing.
            MarkAsNotLoadAgain();
        }
        catch (Exception ex)
        {
            // Only this catch reports machine-level migration failures, and nothing is rethrown.
            Log.Error("Error loading legacy settings: {0}", ex);
        }
    }

    private bool ShouldLoad()
    {
        // A missing or blank marker means not yet migrated. A non-string registry value makes the
        // cast throw, which the caller's catch logs, so migration does not run while that value
        // stays.
        var result = registryHelper.GetValue("HKEY_LOCAL_MACHINE\\SOFTWARE\\JalvaTec\\torrelioPrint\\Agent", legacySettingsKey, null);
        return result == null || string.IsNullOrWhiteSpace((string)result);
    }

    private void MarkAsNotLoadAgain()
    {
        // Any non-blank value works as the marker, since ShouldLoad only tests for blank.
        registryHelper.SetValue("HKEY_LOCAL_MACHINE\\SOFTWARE\\JalvaTec\\torrelioPrint\\Agent", legacySettingsKey, "1");
    }

    /// <summary>
    /// Adds one parameter when the old value exists and is non-blank. A non-string value throws at
    /// the cast and aborts the whole LoadLegacySettings run, leaving the marker unset.
    /// </summary>
    private void LoadLegacySetting(string oldName, string newName, List<Parameter> parameters)
    {
        var value = registryHelper.GetValue("HKEY_LOCAL_MACHINE\\SOFTWARE\\JalvaTec\\torrelioPrint\\Agent", oldName, null);
        if (value == null || string.IsNullOrWhiteSpace((string)value))
        {
            return;
        }

        parameters.Add(new Parameter { Name = newName, Value = (string)value });
    }

    /// <summary>
    /// Rebuilds the host address from the old server value. Spaces are removed first, then the
    /// https scheme and the host port are added, so "srv 01" becomes host srv01 on that port. A
    /// result that fails the well-formedness check is dropped without a log entry.
    /// </summary>
    private void LoadLegacyHostAddress(List<Parameter> parameters)
    {
        var dcsValue = registryHelper.GetValue("HKEY_LOCAL_MACHINE\\SOFTWARE\\JalvaTec\\torrelioPrint\\Agent", "DCSServer", null);
        if (dcsValue == null || string.IsNullOrWhiteSpace((string)dcsValue))
        {
            return;
        }

        var rawAddres = ((string)dcsValue).Replace(" ", string.Empty);
        var newValue = $"https://{rawAddres}:{ServiceDefaults.TorrelioPrintHostPort}";
        if (Uri.IsWellFormedUriString(newValue, UriKind.RelativeOrAbsolute))
        {
            parameters.Add(new Parameter { Name = "HostAddress", Value = newValue });
        }
    }

    private void LoadLegacyToolSettings()
    {
        try
        {
            // A missing, empty or null-parsing file leaves the tool settings untouched.
            if (!fileSystem.FileExists(ServiceDefaults.ToolSettingsJsonPath))
            {
                return;
            }

            var content = file.ReadAllText(ServiceDefaults.ToolSettingsJsonPath);
            if (string.IsNullOrWhiteSpace(content))
            {
                return;
            }

            JsonNode? json = JsonNode.Parse(content);
            if (json == null)
            {
                return;
            }

            // The three old secure-print values are read from the agent registry key, and they
            // override keys in the parsed JSON.
            var legacySPEnabled = registryHelper.GetValue("HKEY_LOCAL_MACHINE\\SOFTWARE\\JalvaTec\\torrelioPrint\\Agent", "SecurePrintEnabled", null);
            var legacySPCustomized = registryHelper.GetValue("HKEY_LOCAL_MACHINE\\SOFTWARE\\JalvaTec\\torrelioPrint\\Agent", "SecurePrintChoiceEnabled", null);
            var legacySPReleasser = registryHelper.GetValue("HKEY_LOCAL_MACHINE\\SOFTWARE\\JalvaTec\\torrelioPrint\\Agent", "ReleaserServer", null);

            // Only the exact string "1" counts as enabled, and any other non-blank value writes
            // false.
            if (legacySPEnabled != null && !string.IsNullOrWhiteSpace((string)legacySPEnabled))
            {
                json["EnableSecurePrint"] = (string)legacySPEnabled == "1";
            }
            else
            {
                json["EnableRetainOrPrint"] = false;
            }

            // A missing or blank choice value writes EnableRetainOrPrint as false rather than
            // keeping the value already in the file.
            if (legacySPCustomized != null && !string.IsNullOrWhiteSpace((string)legacySPCustomized))
            {
                json["EnableRetainOrPrint"] = (string)legacySPCustomized == "1";
            }
            else
            {
                json["EnableRetainOrPrint"] = false;
            }

            // The releaser address is rebuilt like the host address but with the releaser port. An
            // ill-formed result leaves the file's ReleaserAddress as it was.
            if (legacySPReleasser != null && !string.IsNullOrWhiteSpace((string)legacySPReleasser))
            {
                var rawAddres = ((string)legacySPReleasser).Replace(" ", string.Empty);
                var newValue = $"https://{rawAddres}:{ServiceDefaults.TorrelioPrintReleaserPort}";
                if (Uri.IsWellFormedUriString(newValue, UriKind.RelativeOrAbsolute))
                {
                    json["ReleaserAddress"] = newValue;
                }
            }

            // The file is rewritten whenever it parsed, even if no registry value changed
            // anything.
            var updatedContent = json.ToJsonString(jsonOptions);
            file.WriteAllText(ServiceDefaults.ToolSettingsJsonPath, updatedContent);
        }
        catch (Exception ex)
        {
            // Only the exception message is logged, not the stack trace.
            Log.Error("Error loading legacy tool settings: {0}", ex.Message);
        }
    }

    /// <summary>
    /// Copies per-printer legacy values from the printer's registry onto printerInfo. Each missing
    /// or blank value leaves the matching property unchanged, and the per-printer marker is set at
    /// the end only if nothing threw.
    /// </summary>
    public void LoadLegacyPrinterSettings(PrinterInfo printerInfo)
    {
        try
        {
            if (!ShouldLoadPrinter(printerInfo))
            {
                return;
            }

            // The old value disables secure print, so it is inverted: "1" gives EnableSecurePrint
            // false, and any other non-blank value gives true.
            if (TryGetLegacyBoolPrinterSetting(printerInfo, "DisableSecurePrint", out var enablePrintPrint))
            {
                printerInfo.EnableSecurePrint = !enablePrintPrint;
            }

            if (TryGetLegacyBoolPrinterSetting(printerInfo, "DisableDuplexAdjust", out var disableDuplexAdjust))
            {
                printerInfo.DisableDuplexAdjust = disableDuplexAdjust;
            }

            if (TryGetLegacyBoolPrinterSetting(printerInfo, "RemoveWhitespaceEnabled", out var removeWhitespace))
            {
                printerInfo.RemoveWhitespaceEnabled = removeWhitespace;
            }

            if (TryGetLegacyBoolPrinterSetting(printerInfo, "DisableAdvancedPrintingFeatures", out var disableAdvancedPrintingFeatures))
            {
                printerInfo.DisableAdvancedPrintingFeatures = disableAdvancedPrintingFeatures;
            }

            if (TryGetLegacyBoolPrinterSetting(printerInfo, "ForcedPostscriptRasterConversion", out var forcedPostscriptRasterConversion))
            {
                printerInfo.ForcedPostscriptRasterConversion = forcedPostscriptRasterConversion;
            }

            if (TryGetLegacyBoolPrinterSetting(printerInfo, "ForcedOldPCLXLConversion", out var forcedOldPCLXLConversion))
            {
                printerInfo.ForcedOldPCLXLConversion = forcedOldPCLXLConversion;
            }

            if (TryGetLegacyBoolPrinterSetting(printerInfo, "EnableGrayscaleAsColor", out var enableGrayscaleAsColor))
            {
                printerInfo.EnableGrayscaleAsColor = enableGrayscaleAsColor;
            }

            if (TryGetLegacyBoolPrinterSetting(printerInfo, "DisableEcoToner", out var disableEcoToner))
            {
                printerInfo.DisableEcoToner = disableEcoToner;
            }

            if (TryGetLegacyBoolPrinterSetting(printerInfo, "DisableParser", out var disableParser))
            {
                printerInfo.DisableParser = disableParser;
            }

            if (TryGetLegacyBoolPrinterSetting(printerInfo, "ConfigurePcl6SamsungDriver", out var configurePcl6SamsungDriver))
            {
                printerInfo.ConfigurePcl6SamsungDriver = configurePcl6SamsungDriver;
            }

            if (TryGetLegacyBoolPrinterSetting(printerInfo, "EnableForceBlackonlyPjl", out var enableForceBlackonlyPjl))
            {
                printerInfo.EnableForceBlackonlyPjl = enableForceBlackonlyPjl;
            }

            if (TryGetLegacyBoolPrinterSetting(printerInfo, "InsertOnBlankPage", out var insertOnBlankPage))
            {
                printerInfo.InsertOnBlankPage = insertOnBlankPage;
            }

            if (TryGetLegacyBoolPrinterSetting(printerInfo, "ForceMonoConversion", out var forceMonoConversion))
            {
                printerInfo.ForceMonoConversion = forceMonoConversion;
            }

            if (TryGetLegacyBoolPrinterSetting(printerInfo, "ForceDuplexConversion", out var forceDuplexConversion))
            {
                printerInfo.ForceDuplexConversion = forceDuplexConversion;
            }

            if (TryGetLegacyBoolPrinterSetting(printerInfo, "ForceSecurity", out var forceSecurity))
            {
                printerInfo.ForceSecurity = forceSecurity;
            }

            if (TryGetLegacyBoolPrinterSetting(printerInfo, "DisableBiDirectional", out var disableBiDirectional))
            {
                printerInfo.DisableBiDirectional = disableBiDirectional;
            }

            if (TryGetLegacyBoolPrinterSetting(printerInfo, "XLSInsertionMode", out var xLSInsertionMode))
            {
                // The integer property is filled from a flag: "1" gives 1, and any other non-blank
                // value gives 0.
                printerInfo.XLSInsertionMode = xLSInsertionMode ? 1 : 0;
            }

            // These two flags act only when set to "1". When both are "1", NCActivate runs last
            // and leaves accounting enabled.
            if (TryGetLegacyBoolPrinterSetting(printerInfo, "NCDisactivate", out var interlinkDisactivate) && interlinkDisactivate)
            {
                printerInfo.EnableAccounting = false;
            }

            if (TryGetLegacyBoolPrinterSetting(printerInfo, "NCActivate", out var interlinkActivate) && interlinkActivate)
            {
                printerInfo.EnableAccounting = true;
            }

            // The force-color value is copied as its raw string, without interpretation.
            var forceColor = winPrinterRegistry.GetValue(printerInfo.PrinterName, "nCForceColor");
            if (forceColor != null && !string.IsNullOrWhiteSpace((string)forceColor))
            {
                printerInfo.ForceColor = (string)forceColor;
            }

            var tagBorderOffset = winPrinterRegistry.GetValue(printerInfo.PrinterName, "TagBorderOffset");
            // A non-numeric offset is ignored rather than treated as an error.
            if (tagBorderOffset != null && !string.IsNullOrWhiteSpace((string)tagBorderOffset) && int.TryParse((string)tagBorderOffset, out int value))
            {
                printerInfo.TagBorderOffset = value;
            }

            MarkPrinterAsNotLoadAgain(printerInfo);
        }
        catch (Exception ex)
        {
            // Properties already set on printerInfo stay set even though the marker is not
            // written, so the next call repeats the copy.
            Log.Error("Error loading legacy printer info for printer {0}: {1}", printerInfo.PrinterName, ex.Message);
        }
    }

    /// <summary>
    /// Reports whether the printer has a non-blank value for the setting. The out value is true
    /// only for the exact string "1" and false otherwise, including when the method returns false.
    /// </summary>
    private bool TryGetLegacyBoolPrinterSetting(PrinterInfo printerInfo, string setting, out bool value)
    {
        var legacySetting = winPrinterRegistry.GetValue(printerInfo.PrinterName, setting);
        if (legacySetting == null || string.IsNullOrWhiteSpace((string)legacySetting))
        {
            value = false;
            return false;
        }

        value = (string)legacySetting == "1";
        return true;
    }

    private bool ShouldLoadPrinter(PrinterInfo printerInfo)
    {
        // Same blank-means-not-migrated rule as ShouldLoad, but read from the printer's own
        // registry values.
        var result = winPrinterRegistry.GetValue(printerInfo.PrinterName, legacySettingsKey);
        return result == null || string.IsNullOrWhiteSpace((string)result);
    }

    private void MarkPrinterAsNotLoadAgain(PrinterInfo printerInfo)
    {
        // Sets the per-printer marker that makes ShouldLoadPrinter skip this printer afterwards.
        winPrinterRegistry.SetValue(printerInfo.PrinterName, legacySettingsKey, "1");
    }
}
