using System;
using CalleNix.Domain.Defaults;

namespace CalleNix.Domain.Models.Settings;

/// <summary>
///     Class of agent settings
/// </summary>
public class AgentSettings
{
    /// <summary>
    ///     Contains the http address of the server
    /// </summary>
    public Uri HostAddress { get; set; } = DefaultSettings.HostAddress;

    /// <summary>
    ///     Force the user to login with domain on each job, ignoring domains on server
    /// </summary>
    public bool? ForceLocalAuthentication { get; set; } = DefaultSettings.ForceLocalAuthentication;

    /// <summary>
    ///     Allow users to authenticate with PIN
    /// </summary>
    public bool UsePinAuthentication { get; set; } = DefaultSettings.UsePinAuthentication;

    /// <summary>
    ///     Contain ip addresses that will not need authentication
    /// </summary>
    public string AuthenticationExceptionList { get; set; } = DefaultSettings.AuthenticationExceptionList;

    /// <summary>
    ///     Time in seconds to sync with the server profile
    /// </summary>
    public int ProfileTimeUpdate { get; set; } = DefaultSettings.ProfileTimeUpdate;

    /// <summary>
    ///     Ignore certificate from server connection
    /// </summary>
    public bool DisableCertificateValidation { get; set; } = DefaultSettings.DisableCertificateValidation;

    /// <summary>
    ///     Ignore certificate that come from a public https server sync with web server
    /// </summary>
    public bool DisablePublicServerCertificateValidation { get; set; } = DefaultSettings.DisablePublicServerCertificateValidation;

    /// <summary>
    ///     Contain list of domains with no local secure prints, for example: guest and viewer
    /// </summary>
    public string LocalSecurePrintExceptionList { get; set; } = DefaultSettings.LocalSecurePrintExceptionList;

    /// <summary>
    ///     Time in ms to popup expiration
    /// </summary>
    public int PopUpExpiration { get; set; } = DefaultSettings.PopUpExpiration;

    /// <summary>
    ///     Enable proxy with custom settings
    /// </summary>
    public bool EnableProxy { get; set; } = DefaultSettings.EnableProxy;

    /// <summary>
    ///     Http timeout, in minutes
    /// </summary>
    public int HttpTimeout { get; set; } = DefaultSettings.HttpTimeout;

    /// <summary>
    ///     Disable bookkeeping all printers
    /// </summary>
    public bool DisableAccounting { get; set; } = DefaultSettings.DisableAccounting;

    /// <summary>
    ///     List of drivers enabled to parse, use * to allow all drivers, example: "PCL5;PDF;"
    /// </summary>
    public string EnabledDriverList { get; set; } = DefaultSettings.EnabledDriverList;

    /// <summary>
    ///     List of drivers disabled to parse and conversion, use * to disable all, example: "PCL5;PDF;"
    /// </summary>
    public string DisabledDriverList { get; set; } = DefaultSettings.DisabledDriverList;

    /// <summary>
    ///     Save raw spool files to agent trace folder
    /// </summary>
    public bool SaveSpool { get; set; } = DefaultSettings.SaveSpool;

    /// <summary>
    ///     Remove specific output tray change, pcl3gui temp font and pcl set duplex mode  drivers functionalities
    /// </summary>
    public bool DisableAdvancedPrintingFeatures { get; set; } = DefaultSettings.DisableAdvancedPrintingFeatures;

    /// <summary>
    ///     Allow users to change jobs title
    /// </summary>
    public bool AllowJobTitleChange { get; set; } = DefaultSettings.AllowJobTitleChange;

    /// <summary>
    ///     How many seconds of blocking a job with same job title, user and printer
    /// </summary>
    public int BlockDuplicateJobs { get; set; } = DefaultSettings.BlockDuplicateJobs;

    /// <summary>
    ///     Enables an established quantity of grayscale printed pages to be treated as color pages
    /// </summary>
    public bool EnableGrayscaleAsColor { get; set; } = DefaultSettings.EnableGrayscaleAsColor;

    /// <summary>
    ///     Milliseconds to eco toner functions
    /// </summary>
    public int EcotonerTimeout { get; set; } = DefaultSettings.EcotonerTimeout;

    /// <summary>
    ///     Disable logical account
    /// </summary>
    public bool DisableLogicAccounting { get; set; } = DefaultSettings.DisableLogicAccounting;

    /// <summary>
    ///     Disable toner save rules
    /// </summary>
    public bool DisableEcoToner { get; set; } = DefaultSettings.DisableEcoToner;

    /// <summary>
    ///     Disable save and use last spool analysis results
    /// </summary>
    public bool DisableDailyNpl { get; set; } = DefaultSettings.DisableDailyNpl;

    /// <summary>
    ///     Block a job that exceeds a number of copies
    /// </summary>
    public int BlockCopies { get; set; } = DefaultSettings.BlockCopies;

    /// <summary>
    ///     Disable the ability to connect with usb port of mfp, and use special automonitoring features
    /// </summary>
    public bool DisableLocalUSBCommunication { get; set; } = DefaultSettings.DisableLocalUSBCommunication;

    /// <summary>
    ///     Disable the change job to and from duplex
    /// </summary>
    public bool DisableDuplexAdjust { get; set; } = DefaultSettings.DisableDuplexAdjust;

    /// <summary>
    ///     Removes an empty last page only if the number of pages is even
    /// </summary>
    public bool EliminateLastBlankPage { get; set; } = DefaultSettings.EliminateLastBlankPage;

    /// <summary>
    ///     Toggle pages over 297 mm (11.6 inches)
    /// </summary>
    public bool EnableLargePaper { get; set; } = DefaultSettings.EnableLargePaper;

    /// <summary>
    ///     Time in minutes to local inventory
    /// </summary>
    public int ScheduledInventory { get; set; } = DefaultSettings.ScheduledInventory;

    /// <summary>
    ///     Time in seconds to sync inventory bug
    /// </summary>
    public int InventoryFailTimeUpdate { get; set; } = DefaultSettings.InventoryFailTimeUpdate;

    /// <summary>
    ///     Force conversion pcl-xl version
    /// </summary>
    public bool ForcedOldPCLXLConversion { get; set; } = DefaultSettings.ForcedOldPCLXLConversion;

    /// <summary>
    ///     Remove whitespace files inside tags for proof secure print
    /// </summary>
    public bool RemoveWhitespaceEnabled { get; set; } = DefaultSettings.RemoveWhitespaceEnabled;

    /// <summary>
    ///     Parser forces black and white PDL with absolute coordinates PCL5 markup
    /// </summary>
    public bool EnableForceBlackonlyPjl { get; set; } = DefaultSettings.EnableForceBlackonlyPjl;

    /// <summary>
    ///     Force rasterization using PostScript driver to spool files
    /// </summary>
    public bool ForcedPostscriptRasterConversion { get; set; } = DefaultSettings.ForcedPostscriptRasterConversion;

    /// <summary>
    ///     Initial offset in pixels of security tags
    /// </summary>
    public int TagBorderOffset { get; set; } = DefaultSettings.TagBorderOffset;

    /// <summary>
    ///     Excel sheets rendering insertion mode
    /// </summary>
    public int XLSInsertionMode { get; set; } = DefaultSettings.XLSInsertionMode;

    /// <summary>
    ///     Setting to insert only on blank page
    /// </summary>
    public bool InsertOnBlankPage { get; set; } = DefaultSettings.InsertOnBlankPage;

    /// <summary>
    ///     Run Agent in releaser offline mode
    /// </summary>
    public bool ReleaserOffline { get; set; } = DefaultSettings.ReleaserOffline;

    /// <summary>
    ///     Show cost popup when a secureprint job release
    /// </summary>
    public bool ShowCostReleaserPrint { get; set; } = DefaultSettings.ShowCostReleaserPrint;

    /// <summary>
    ///     When using secure print, always make print in mono
    /// </summary>
    public bool ForceMonoConversion { get; set; } = DefaultSettings.ForceMonoConversion;

    /// <summary>
    ///     When using secure print, always make print in duplex mode
    /// </summary>
    public bool ForceDuplexConversion { get; set; } = DefaultSettings.ForceDuplexConversion;

    /// <summary>
    ///     When releasing a job from the releaser, display a pin request for it
    /// </summary>
    public bool ForceSecurity { get; set; } = DefaultSettings.ForceSecurity;

    /// <summary>
    ///     Interval in seconds to perform snmp query when using secure print
    /// </summary>
    public int SNMPQueryInterval { get; set; } = DefaultSettings.SNMPQueryInterval;

    /// <summary>
    ///     Monitoring time to release the job on the secure print
    /// </summary>
    public int SecurePrintMonitorTime { get; set; } = DefaultSettings.SecurePrintMonitorTime;

    /// <summary>
    ///     Save a npl cache file to diagnostic
    /// </summary>
    public bool NPLBackup { get; set; } = DefaultSettings.NPLBackup;

    /// <summary>
    ///     Run the agent with the parser module disabled
    /// </summary>
    public bool DisableParser { get; set; } = DefaultSettings.DisableParser;

    /// <summary>
    ///     Enables parsing of copies to adjust printing mode (toner save rules)
    /// </summary>
    public bool EnableCopyInfo { get; set; } = DefaultSettings.EnableCopyInfo;

    /// <summary>
    ///     And timeout for spool file analysis, BE CAREFUL when changing this setting, the VALUE needs to make sense
    /// </summary>
    public int MaxTimeAnalyzeFile { get; set; } = DefaultSettings.MaxTimeAnalyzeFile;

    /// <summary>
    ///     In case of installation of virtual ports (please see DisableLocalUsbCommunication), it disables the functionality
    ///     of sending information from the mfp to the PC. Use to do local secure printing with cancel
    /// </summary>
    public bool DisableBiDirectional { get; set; } = DefaultSettings.DisableBiDirectional;

    /// <summary>
    ///     Enable contingency password remember feature
    /// </summary>
    public bool EnablePasswordRemember { get; set; } = DefaultSettings.EnablePasswordRemember;

    /// <summary>
    ///     Ip address cache cleanup cycle in minutes
    /// </summary>
    public int ContingencyPrinterCache { get; set; } = DefaultSettings.ContingencyPrinterCache;

    /// <summary>
    ///     Enables whether or not to audit locally after sending a job to a printer.
    /// </summary>
    public bool EnableAuditing { get; set; } = DefaultSettings.EnableAuditing;

    /// <summary>
    ///     Path to save auditing files
    /// </summary>
    public string AuditingFolder { get; set; } = DefaultSettings.AuditingFolder;

    /// <summary>
    ///     Send corporate jobs to audit server even if local printer
    /// </summary>
    public bool AuditCorporateJobs { get; set; } = DefaultSettings.AuditCorporateJobs;

    /// <summary>
    ///     Send private jobs to audit server even if local printer
    /// </summary>
    public bool AuditPrivateJobs { get; set; } = DefaultSettings.AuditPrivateJobs;

    /// <summary>
    ///     Activates contingency mode if the printer goes offline
    /// </summary>
    public bool EnablePrinterOfflineFallback { get; set; } = DefaultSettings.EnablePrinterOfflineFallback;

    /// <summary>
    ///     Timeout in ms to detect if printer is turned off
    /// </summary>
    public int ContingencyTimeout { get; set; } = DefaultSettings.ContingencyTimeout;

    /// <summary>
    ///     Enables the contingency for printers to be used as shared printers
    /// </summary>
    public bool EnableContingencyForSharedPrinters { get; set; } = DefaultSettings.EnableContingencyForSharedPrinters;

    /// <summary>
    ///     Contains the http address of the web server that can be found externally
    /// </summary>
    public Uri PublicAddress { get; set; } = DefaultSettings.PublicAddress;

    /// <summary>
    ///     Maximum size in bytes of someone to send in POST HTTP to the agent
    /// </summary>
    public int MaxUploadSize { get; set; } = DefaultSettings.MaxUploadSize;

    /// <summary>
    ///     not reboot the agent after changes in system tray
    /// </summary>
    public bool PopUpWithoutReboot { get; set; } = DefaultSettings.PopUpWithoutReboot;

    /// <summary>
    ///     Maximum number of requests that a single IP address can make, zero to disable
    /// </summary>
    public int RateLimitMaxRequestsPerIp { get; set; } = DefaultSettings.RateLimitMaxRequestsPerIp;

    /// <summary>
    ///     Window size in milliseconds to check the IP address limit, zero to disable
    /// </summary>
    public int RateLimitWindow { get; set; } = DefaultSettings.RateLimitWindow;

    /// <summary>
    ///     Enables cloud-based release mode, showing include printers not managed by the agent in the release list
    /// </summary>
    public bool AllowCloudBasedRelease { get; set; } = DefaultSettings.AllowCloudBasedRelease;

    /// <summary>
    ///     Cache update interval in minutes for printers not managed by the agent in cloud mode
    /// </summary>
    public int CloudReleasePrintersCache { get; set; } = DefaultSettings.CloudReleasePrintersCache;

    /// <summary>
    ///     Disables secure print/retain for jobs that do not have the releaser queue
    /// </summary>
    public bool OnlyReleaserQueues { get; set; } = DefaultSettings.OnlyReleaserQueues;

    /// <summary>
    ///     Starts spool validation in server compatibility mode
    /// </summary>
    public bool ServerWithLegacySupport { get; set; } = DefaultSettings.ServerWithLegacySupport;

    /// <summary>
    ///     Enables process isolation mode
    /// </summary>
    public bool UseProcessIsolation { get; set; } = DefaultSettings.UseProcessIsolation;

    /// <summary>
    ///     Set the time in minutes to waits for a free printer to print the job
    /// </summary>
    public int ReleasedPrintMonitorTime { get; set; } = DefaultSettings.ReleasedPrintMonitorTime;
}
