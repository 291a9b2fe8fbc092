/*
 * Copies settings once from registry values under the agent key into the current configuration.
 * Each known legacy value name is mapped to its current parameter name, and the legacy server name
 * becomes an HTTPS host address. Secure print and releaser values are also written into the tool
 * settings JSON file. The collected parameters are then applied through toolParametersFeature. A
 * registry marker written at the end stops later runs, so an exception before it leaves the
 * migration to be retried on the next call.
 */
namespace CalleNix.Domain.Features.Settings;

using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Nodes;
using Commons;
using Defaults;
using ExternalServices.WinRegistry;
using Models.Settings.Host;
using Serilog;

/// <summary>
/// Load old settings from the old TORRELIO DLL agent.
/// </summary>
[ExcludeFromCodeCoverage]
public class LegacySettingsLoader(
    IRegistryHelper registryHelper,
    IToolParametersFeature toolParametersFeature,
    IFileSystem fileSystem,
    IFile file)
{
    /// <summary>
    /// Indented output keeps the rewritten tool settings file readable.
    /// </summary>
    private static readonly JsonSerializerOptions jsonOptions = new() { WriteIndented = true };
    /// <summary>
    /// Registry value name of the marker: any value that is not blank means the migration has
    /// already run.
    /// </summary>
    private const string legacySettingsKey = "TORRELIOLegacySettingsLoaded";

    public void LoadLegacySettings()
    {

        try
        {
            if (!ShouldLoad())
                return;

            var parameters = new List<Parameter>();

            // Each pair maps a legacy registry value name to the parameter name used now. Names
            // that are absent or blank in the registry add nothing, so the list holds only values
            // actually found.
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
            LoadLegacySetting("UseProcessIsolation", "UseProcessIsolation", parameters);
            
            // The host address is added after the mapped settings. The tool settings file is
            // rewritten separately from the parameter list.
            LoadLegacyHostAddress(parameters);
            LoadLegacyToolSettings();
            
            // Applied before the marker is written, so a failure here leaves the migration to run
            // again.
            toolParametersFeature.ExecuteFeature(parameters);

            MarkAsNotLoadAgain();
        }
        catch (Exception e)
        {
            Log.Error("Error loading legacy settings: {0}", e);
        }
    }

    private bool ShouldLoad()
    {
        // A null default makes an absent marker come back as null.
        var regResult = registryHelper.GetValue(ServiceDefaults.WindowsRegAgentKey, legacySettingsKey, null);

        // A registry value that is not a string throws InvalidCastException at the cast, and
        // LoadLegacySettings catches and logs it without writing the marker.
        return regResult == null || string.IsNullOrWhiteSpace((string)regResult);
    }

    private void MarkAsNotLoadAgain()
    {
        // Any value that is not blank would stop later runs, because ShouldLoad only checks for
        // blankness.
        registryHelper.SetValue(ServiceDefaults.WindowsRegAgentKey, legacySettingsKey, "1");
    }

    private void LoadLegacySetting(string oldName, string newName, List<Parameter> parameters)
    {
        var regResult = registryHelper.GetValue(ServiceDefaults.WindowsRegAgentKey, oldName, null);
        
        if (regResult == null || string.IsNullOrWhiteSpace((string)regResult)) return;

        // The registry string is passed on as it is, with no conversion.
        parameters.Add(new Parameter{ Name = newName, Value = (string)regResult });
    }
    private void LoadLegacyHostAddress(List<Parameter> parameters)
    {
        var regResult = registryHelper.GetValue(ServiceDefaults.WindowsRegAgentKey, "DCSServer", null);
        
        if (regResult == null || string.IsNullOrWhiteSpace((string)regResult)) return;

        var hostServer = ((string)regResult).Replace(" ", "");
        
        var hostAddress = $"https://{hostServer}:{ServiceDefaults.TorrelioPrintHostPort}";
        
        // An address that fails this check is dropped without a log, and HostAddress stays unset.
        if (Uri.IsWellFormedUriString(hostAddress, UriKind.RelativeOrAbsolute))
        {
            parameters.Add(new Parameter{ Name = "HostAddress", Value = hostAddress });
        }
    }
    
    private void LoadLegacyToolSettings()
    {
        try
        {
            // Only an existing file that is not blank and parses to a JSON value is rewritten;
            // otherwise it is left untouched.
            if (!fileSystem.FileExists(ServiceDefaults.ToolSettingsJsonPath))
                return;
            
            var strJson = file.ReadAllText(ServiceDefaults.ToolSettingsJsonPath);

            if (string.IsNullOrWhiteSpace(strJson)) return;

            // A root that is not an object, such as an array, makes the property assignments below
            // throw, and that is caught and logged.
            var jsonObj = JsonNode.Parse(strJson);
                
            if (jsonObj == null) return;

            var securePrintEnabled = registryHelper.GetValue(ServiceDefaults.WindowsRegAgentKey, "SecurePrintEnabled", null);

            var securePrintChoiceEnabled = registryHelper.GetValue(ServiceDefaults.WindowsRegAgentKey, "SecurePrintChoiceEnabled", null);

            var releaserServer = registryHelper.GetValue(ServiceDefaults.WindowsRegAgentKey, "ReleaserServer", null);

            // A registry value of exactly "1" turns secure print on. Any other value, blank or
            // missing, writes false, so the rewritten file always holds an explicit
            // EnableSecurePrint.
            if (securePrintEnabled != null && !string.IsNullOrWhiteSpace((string)securePrintEnabled))
            {
                jsonObj["EnableSecurePrint"] = (string)securePrintEnabled == "1";
            }
            else
            {
                jsonObj["EnableSecurePrint"] = false;
            }

            // The retain-or-print choice follows the same rule.
            if (securePrintChoiceEnabled != null && !string.IsNullOrWhiteSpace((string)securePrintChoiceEnabled))
            {
                jsonObj["EnableRetainOrPrint"] = (string)securePrintChoiceEnabled == "1";
            }
            else
            {
                jsonObj["EnableRetainOrPrint"] = false;
            }

            // Unlike the two flags, a missing or blank releaser server leaves any ReleaserAddress
            // already in the file unchanged.
            if (releaserServer != null && !string.IsNullOrWhiteSpace((string)releaserServer))
            {
                var releaserServerName = ((string)releaserServer).Replace(" ", "");
        
                // Built the same way as the host address, with spaces removed and HTTPS, but using
                // the releaser port.
                var releaserServerAddress = $"https://{releaserServerName}:{ServiceDefaults.TorrelioPrintReleaserPort}";
        
                if (Uri.IsWellFormedUriString(releaserServerAddress, UriKind.RelativeOrAbsolute))
                {
                    jsonObj["ReleaserAddress"] = releaserServerAddress;
                }
            }

            var fileStr = jsonObj.ToJsonString(jsonOptions);
            
            file.WriteAllText(ServiceDefaults.ToolSettingsJsonPath, fileStr);
        }
        catch (Exception e)
        {
            // Only the message is logged, and the exception does not reach LoadLegacySettings, so
            // the marker is still written after a tool settings failure.
            Log.Error("Error loading legacy tool settings: {0}", e.Message);
        }   
    }
}
