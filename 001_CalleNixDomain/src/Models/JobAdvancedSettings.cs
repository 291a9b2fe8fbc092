/*
 * Collects the per-job switches that PrintJob exposes through its Settings property. Most defaults
 * come from DefaultSettings constants, so changing a constant there changes every new instance. A
 * few are fixed here instead, such as BlockDuplicateJobs, EcotonerTimeout and the two port flags.
 * Settings that are periods of time are stored as TimeSpan and built from counts of seconds or
 * minutes when the object is constructed.
 */
using System;
using System.Collections.Generic;
using CalleNix.Domain.Defaults;

namespace CalleNix.Domain.Models;

public class JobAdvancedSettings
{
    public bool EnableAuthentication { get; set; }
    /// <summary>
    /// Nullable, so a value that was never set can be told apart from an explicit false.
    /// </summary>
    public bool? ForceLocalAuthentication { get; set; }
    public bool PinAuthentication { get; set; }
    /// <summary>
    /// The collection expressions give empty, non-null lists, so callers can add or search without
    /// checking for null.
    /// </summary>
    public List<User> AuthenticationUserException { get; set; } = [];
    public List<string> AuthenticationDomainException { get; set; } = [];
    /// <summary>
    /// DefaultSettings.PopUpExpiration is read here as a number of seconds.
    /// </summary>
    public TimeSpan PopUpExpiration { get; set; } = TimeSpan.FromSeconds(DefaultSettings.PopUpExpiration);
    /// <summary>
    /// PrintJob.VerifyTitleChange reads this flag; when it is false, a new title in the pop-up
    /// result is ignored.
    /// </summary>
    public bool AllowJobTitleChange { get; set; } = DefaultSettings.AllowJobTitleChange;
    public bool SaveSpool { get; set; }
    public TimeSpan BlockDuplicateJobs { get; set; } = TimeSpan.FromSeconds(0);
    /// <summary>
    /// Fixed at five minutes here rather than taken from DefaultSettings, unlike most of its
    /// neighbours.
    /// </summary>
    public TimeSpan EcotonerTimeout { get; set; } = TimeSpan.FromMinutes(5);
    public bool DisableEcoToner { get; set; } = DefaultSettings.DisableEcoToner;
    public int BlockCopies { get; set; } = DefaultSettings.BlockCopies;
    public bool AllowRemotePorts { get; set; } = false;
    public bool AllowLpdPorts { get; set; } = false;
    public string ForceDomain { get; set; } = string.Empty;
    /// <summary>
    /// This setting and several below share their names with nullable properties on PrinterInfo:
    /// the conversion, whitespace, PJL, tag offset, insertion mode, parser and security switches.
    /// </summary>
    public bool DisableDuplexAdjust { get; set; } = DefaultSettings.DisableDuplexAdjust;
    public bool EliminateLastBlankPage { get; set; } = DefaultSettings.EliminateLastBlankPage;
    public bool EnableLargePaper { get; set; } = DefaultSettings.EnableLargePaper;
    public bool ForcedOldPCLXLConversion { get; set; } = DefaultSettings.ForcedOldPCLXLConversion;
    public bool RemoveWhitespaceEnabled { get; set; } = DefaultSettings.RemoveWhitespaceEnabled;
    public bool EnableForceBlackonlyPjl { get; set; } = DefaultSettings.EnableForceBlackonlyPjl;
    public bool ForcedPostscriptRasterConversion { get; set; } = DefaultSettings.ForcedPostscriptRasterConversion;
    public int TagBorderOffset { get; set; } = DefaultSettings.TagBorderOffset;
    public int XLSInsertionMode { get; set; } = DefaultSettings.XLSInsertionMode;
    public bool InsertOnBlankPage { get; set; } = DefaultSettings.InsertOnBlankPage;
    public int MinimumJobSize { get; set; } = DefaultSettings.MinimumJobSize;
    public int MaxJobWarning { get; set; } = DefaultSettings.MaxJobWarning;
    /// <summary>
    /// Has no initializer, so it starts false.
    /// </summary>
    public bool GrayscaleAsColor { get; set; }
    public int MaxPages { get; set; } = DefaultSettings.MaxPages;
    public List<string> ErpUserTokens { get; set; } = new();
    public string ErpTagUser { get; set; } = string.Empty;
    public string ErpNameabilityDomain { get; set; } = string.Empty;
    public bool ErpNamehabilityEnabled { get; set; }
    public bool ShowCostReleaserPrint { get; set; } = DefaultSettings.ShowCostReleaserPrint;
    public bool ReleaserOffline { get; set; } = DefaultSettings.ReleaserOffline;
    public bool ForceMonoConversion { get; set; } = DefaultSettings.ForceMonoConversion;
    public bool ForceDuplexConversion { get; set; } = DefaultSettings.ForceDuplexConversion;
    public bool ForceSecurity { get; set; } = DefaultSettings.ForceSecurity;
    public bool DisableParser { get; set; } = DefaultSettings.DisableParser;
    public int MaxTimeAnalyzeFile { get; set; } = DefaultSettings.MaxTimeAnalyzeFile;
    public bool EnablePasswordRemember { get; set; } = DefaultSettings.EnablePasswordRemember;
    public int ContingencyPrinterCache { get; set; } = DefaultSettings.ContingencyPrinterCache;
    public bool AuditCorporateJobs { get; set; } = DefaultSettings.AuditCorporateJobs;
    public bool AuditPrivateJobs { get; set; } = DefaultSettings.AuditPrivateJobs;
    public bool EnableContingency { get; set; } = DefaultSettings.EnableContingency;
    /// <summary>
    /// Also converted from seconds, like PopUpExpiration.
    /// </summary>
    public TimeSpan ContingencyTimeout { get; set; } = TimeSpan.FromSeconds(DefaultSettings.ContingencyTimeout);
    public bool EnableContingencyForSharedPrinters { get; set; } = DefaultSettings.EnableContingencyForSharedPrinters;
}
