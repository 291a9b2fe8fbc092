/*
 * Holds the fallback value of each agent setting as a static get-only property. Each value except
 * TracePath is set once by an initializer when the class is first used; TracePath checks the
 * operating system on every read. A few defaults are derived: AuditingFolder is built from
 * ServiceDefaults.WorkFolder, and EnablePrinterOfflineFallback and
 * DisablePublicServerCertificateValidation copy EnableContingency and
 * DisableCertificateValidation, so they take whatever initial value those sources get.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Runtime.InteropServices;
using CalleNix.Domain.Models.Settings;

namespace CalleNix.Domain.Defaults;

[ExcludeFromCodeCoverage]
public static class DefaultSettings
{
    /// <summary>
    /// Evaluated on each read rather than cached. The Windows value has no trailing separator while
    /// the other ends with '/', so callers should join names with Path.Combine rather than plain
    /// concatenation.
    /// </summary>
    public static string TracePath
    {
        get
        {
            if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
            {
                return @"C:\Windows\Temp\torrelio-print-agent";
            }

            return @"/var/log/torrelio-print-agent/";
        }
    }

    public static string DefaultLanguage { get; } = "1406";
    public static string DefaultWinWorkfolder { get; } = @"C:\Windows\System32\config\systemprofile\AppData\Roaming\torrelio-print-agent";
    public static ToolSettings.TraceLevels TraceLevel { get; } = ToolSettings.TraceLevels.VERBOSE;
    public static bool UsePinAuthentication { get; } = false;
    public static bool EnableSecurePrint { get; } = false;
    public static bool EnableRetainOrPrint { get; } = false;
    public static bool DisableCertificateValidation { get; } = true;
    public static bool EnableProxy { get; } = false;
    public static string ReleaserAddress { get; } = string.Empty;
    /// <summary>
    /// Built once as an https loopback address with the port interpolated into the string, so the
    /// Uri parse runs at type initialization.
    /// </summary>
    public static Uri HostAddress { get; } = new($"https://127.0.0.1:{56569}");
    public static string AuthenticationExceptionList { get; } = string.Empty;
    public static int ProfileTimeUpdate { get; } = 1440;
    public static string LocalSecurePrintExceptionList { get; } = string.Empty;
    public static int PopUpExpiration { get; } = 60;
    public static int HttpTimeout { get; } = 60;
    public static bool DisableAccounting { get; } = false;
    /// <summary>
    /// Expression-bodied, so each read returns null. Null means no override:
    /// AuthenticationValidator uses job.Settings.ForceLocalAuthentication only when it is non-null
    /// and otherwise falls back to EnableAuthentication.
    /// </summary>
    public static bool? ForceLocalAuthentication => default;
    /// <summary>
    /// Null rather than empty for both driver lists, so consumers must handle null.
    /// </summary>
    public static string? EnabledDriverList { get; } = null;
    public static string? DisabledDriverList { get; } = null;
    public static bool SaveSpool { get; } = false;
    public static bool DisableAdvancedPrintingFeatures { get; } = false;
    public static bool AllowJobTitleChange { get; } = false;
    public static int BlockDuplicateJobs { get; } = 0;
    public static bool EnableGrayscaleAsColor { get; } = false;
    public static int EcotonerTimeout { get; } = 5;

    public static bool DisableLogicAccounting { get; } = false;
    public static bool DisableEcoToner { get; } = false;
    public static bool DisableDailyNpl { get; } = false;
    public static int BlockCopies { get; } = 0;
    public static bool DisableLocalUSBCommunication { get; } = false;
    public static bool DisableDuplexAdjust { get; } = false;
    public static bool EliminateLastBlankPage { get; } = false;
    public static bool EnableLargePaper { get; } = false;
    public static int ScheduledInventory { get; } = -1;
    public static int InventoryFailTimeUpdate { get; } = 30;
    public static bool ForcedOldPCLXLConversion { get; } = false;
    public static bool RemoveWhitespaceEnabled { get; } = false;
    public static bool EnableForceBlackonlyPjl { get; } = false;
    public static bool ForcedPostscriptRasterConversion { get; } = false;
    public static int TagBorderOffset { get; } = 0;
    public static int XLSInsertionMode { get; } = 0;
    public static bool InsertOnBlankPage { get; } = true;
    public static int MinimumJobSize { get; } = 0;
    public static int MaxJobWarning { get; } = 20;

    public static int MaxPages { get; } = 1000;
    public static bool ReleaserOffline { get; } = false;
    public static bool ShowCostReleaserPrint { get; } = false;
    public static bool ForceMonoConversion { get; } = false;
    public static bool ForceDuplexConversion { get; } = false;
    public static bool ForceSecurity { get; } = false;
    public static int SNMPQueryInterval { get; } = 30;
    public static int SecurePrintMonitorTime { get; } = 5;
    public static bool NPLBackup { get; } = false;
    public static bool DisableParser { get; } = false;
    public static bool EnableCopyInfo { get; } = false;
    public static int MaxTimeAnalyzeFile { get; } = 900;
    public static bool DisableBiDirectional { get; } = false;
    public static bool ConfigurePcl6SamsungDriver { get; } = false;
    public static bool EnablePasswordRemember { get; } = true;
    public static int ContingencyPrinterCache { get; } = 0;
    public static bool EnableAuditing { get; } = false;
    /// <summary>
    /// Combined from ServiceDefaults.WorkFolder when this class initializes, so it reflects that
    /// value at that moment. Auditing treats the configured folder as the root every audit path
    /// must stay inside.
    /// </summary>
    public static string AuditingFolder { get; } = Path.Combine(ServiceDefaults.WorkFolder, "auditing");
    public static bool AuditCorporateJobs { get; } = true;
    public static bool AuditPrivateJobs { get; } = true;
    public static bool EnableContingency { get; } = true;
    public static int ContingencyTimeout { get; } = 15;
    public static bool EnableContingencyForSharedPrinters { get; } = false;
    public static bool PopUpWithoutReboot { get; } = false;
    /// <summary>
    /// Static initializers run in textual order, so this copy only sees true because
    /// EnableContingency is declared above. Moved above it, it would read the default false.
    /// </summary>
    public static bool EnablePrinterOfflineFallback { get; } = EnableContingency;
    /// <summary>
    /// Same ordering rule: it copies DisableCertificateValidation because that property is
    /// initialized earlier in the class.
    /// </summary>
    public static bool DisablePublicServerCertificateValidation { get; } = DisableCertificateValidation;
    /// <summary>
    /// Null means no public address is set; the Uri is nullable, unlike HostAddress.
    /// </summary>
    public static Uri? PublicAddress { get; } = null;
    public static int MaxUploadSize { get; } = 100;
    public static int RateLimitMaxRequestsPerIp { get; } = 100;
    public static int RateLimitWindow { get; } = 60;
    public static bool AllowCloudBasedRelease { get; } = false;
    public static int CloudReleasePrintersCache { get; } = 10;
    public static bool OnlyReleaserQueues { get; } = false;
    public static bool ServerWithLegacySupport { get; } = false;
    public static bool UseProcessIsolation { get; } = false;
    public static int ReleasedPrintMonitorTime { get; } = 5;
    public static bool EnableCloudBasedRelease { get; } = false;
    public static int TokenExpirationTime { get; } = 0;
}
