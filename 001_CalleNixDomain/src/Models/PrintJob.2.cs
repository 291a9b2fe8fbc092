/*
 * Models one print job as it moves through processing: identity and spool details, page counts,
 * paper and quality, and nested objects for printer data, policy decisions, quotas, chargeback,
 * per-job settings, secure-print retention, session memory and OS interop. The nested objects are
 * created on construction, so only the three runtime references PopupUser, PdfDocument and
 * MappedVirtualQueue start null. Clone makes a deep copy through a System.Text.Json round trip,
 * which drops JsonIgnore members; it puts back only PopupUser, by reference. The file-name helpers
 * build spool and output paths from the numeric JobId, and VerifyTitleChange applies a title from
 * a pop-up when settings allow it.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Globalization;
using System.Text.Json;
using System.Text.Json.Serialization;
using Aspose.Pdf;
using CalleNix.Domain.Defaults;
using CalleNix.Domain.Features.PopUps;
using CalleNix.Domain.Models.Entities.PublicServer;
using CalleNix.Domain.Models.HostModels;
using CalleNix.Domain.Models.ParserModels;
using CalleNix.Domain.Models.ReleaserModels;
using CalleNix.Domain.Models.Settings.Host;

namespace CalleNix.Domain.Models;

public class PrintJob : ICloneable
{
	/// <summary>
	/// The RAW data type name used by the Windows print spooler.
	/// </summary>
	public const string WINPRINTER_RAW_DATATYPE = "RAW";

	/// <summary>
	/// These annotations take effect only when a validator runs them; AllowEmptyStrings on JobTitle
	/// and AdditionalOptions lets their empty defaults pass while null is still rejected.
	/// </summary>
	[Required]
	public string JobId { get; set; } = string.Empty;
	[Required] 
	public string UserName { get; set; } = string.Empty;
	[Required]
	public string PrinterName { get; set; } = string.Empty;
	[Required(AllowEmptyStrings = true)]
	public string JobTitle { get; set; } = string.Empty;
	[Required(AllowEmptyStrings = true)]
	public string AdditionalOptions { get; set; } = string.Empty;
	/// <summary>
	/// Required cannot fail on a non-nullable int, so only the default of 1 keeps an unset value
	/// meaningful.
	/// </summary>
	[Required]
	public int Copies { get; set; } = 1;
	public string ConvertedCupsJobId { get; set; } = string.Empty;
	public string OriginatingHost { get; set; } = string.Empty;
	public string JobUuid { get; set; } = string.Empty;
	public string CupsPdfPath { get; set; } = string.Empty;
	public string ConvertedJobOptions { get; set; } = string.Empty;
	public bool CanShowAlertPopUp { get; set; } = true;
	public bool Duplex { get; set; } = false;
	public bool LastPageIsColor { get; set; } = false;
	public Guid UserStationId { get; set; } = Guid.Empty;
	public int Quality { get; set; } = 300; 
	/// <summary>
	/// With MonoPages at 1 and ColorPages at 0, a fresh job has TotalPages 1; 3 mono and 2 color
	/// pages give 5.
	/// </summary>
	public int MonoPages { get; set; } = 1;
	public int ColorPages { get; set; }
	public int TotalPages => MonoPages + ColorPages; 
	public int MultiUp { get; set; } = 1; 
	public uint Size { get; set; } = 1;
	// Do not dehydrate xps string since it could be huge.
	[JsonIgnore]
	public string XpsJobId { get; set; } = string.Empty;
	public PaperKind Paper { get; set; } = PaperKind.A4;
	public LanguageType Language { get; set; }
	/// <summary>
	/// DateTime.MinValue marks a timestamp that has not been set.
	/// </summary>
	public DateTime TimeAtCreation { get; set; } = DateTime.MinValue;
	public DateTime TimeAtProcessing { get; set; } = DateTime.MinValue;
	public User UserInfo { get; set; } = new();
	public PrinterInfo PrinterInfo { get; set; } = new();
	public PrintJobPolicyInfo Policies { get; set; } = new();
	public PrintJobQuotas Quotas { get; set; } = new();
	public PrintJobChargeback Chargeback { get; set; } = new();
	public JobAdvancedSettings Settings { get; set; } = new();
	public PrintJobSecurePrint SecurePrint { get; set; } = new();
	public PrintJobSessionMemory SessionMemory { get; set; } = new();
	/// <summary>
	/// True if mono conversion is set, or if duplex conversion is set and there is more than one
	/// page; with only ConvertToDuplex, a 1-page job gives false and a 2-page job gives true.
	/// </summary>
	public bool HasConversion => Policies.ConvertToMono || (Policies.ConvertToDuplex && TotalPages > 1);
	public bool RequestNewCupsJob { get; set; }
	public bool IsQuotaViewerAuth { get; set; }
	public bool OfflineMode { get; set; }
	public bool IsIgnored { get; set; }
	public bool IsVirtualQueueJob { get; set; }
	public bool IsLegacy { get; set; }
	public bool IsLegacyCancellation { get; set; }
	public StampLogon StampLogon { get; set; } = new();
	public JobOsInteropInfo OsInteropInfo { get; set; } = new();
	/// <summary>
	/// Kept out of JSON; Clone copies this reference back by hand, so the original and the clone
	/// share the same pop-up user.
	/// </summary>
	[JsonIgnore]
	public IPopUpUser? PopupUser { get; set; } 
	/// <summary>
	/// Also kept out of JSON and not restored by Clone, so a clone has PdfDocument and
	/// MappedVirtualQueue null.
	/// </summary>
	[JsonIgnore]
	public Document? PdfDocument { get; set; }
	[JsonIgnore]
	public MappedQueueEntity? MappedVirtualQueue { get; set; }

	/// <summary>
	/// Serializes to JSON and deserializes into a new PrintJob, so nested objects and lists are
	/// copied rather than shared. JsonIgnore members come back at their defaults: XpsJobId empty,
	/// PdfDocument and MappedVirtualQueue null, and session-memory Behavior and Cache reset.
	/// Computed members such as TotalPages and HasConversion are recalculated from the copied
	/// values.
	/// </summary>
	public object Clone()
	{
		var job = JsonSerializer.Deserialize<PrintJob>(JsonSerializer.Serialize(this));
		// Deserialize returns null for the JSON literal null, so a null result is raised as a
		// JsonException and is never returned.
		if (job == null)
		{
			throw new JsonException("Error while cloning PrintJob");
		}
		job.PopupUser = PopupUser;
		return job;
	}

	/// <summary>
	/// Builds "&lt;SpoolDir&gt;\&lt;JobId padded to five digits&gt;.spl". For example, SpoolDir
	/// "C:\spool" and JobId "42" give "C:\spool\00042.spl", and an id longer than five digits is
	/// written in full. int.Parse throws if JobId is not an integer, and that includes the empty
	/// default.
	/// </summary>
	public string GetSPLFileName()
	{
		return string.Format(CultureInfo.InvariantCulture, "{0}\\{1:D5}.{2}", PrinterInfo.SpoolDir, int.Parse(JobId), "spl");
	}
		
	/// <summary>
	/// Uses the same pattern with the .shd extension, so both spool files share one base name.
	/// </summary>
	public string GetSHDFileName()
	{
		return string.Format(CultureInfo.InvariantCulture, "{0}\\{1:D5}.{2}", PrinterInfo.SpoolDir, int.Parse(JobId), "shd");
	}
		
	/// <summary>
	/// Uses the same five-digit numbering, but the folder is
	/// ServiceDefaults.SecurePrintOutputFolder instead of the printer's spool directory.
	/// </summary>
	public string GetNroFileName()
	{
		return string.Format(CultureInfo.InvariantCulture, "{0}\\{1:D5}.{2}", ServiceDefaults.SecurePrintOutputFolder, int.Parse(JobId), "nro");
	}

	/// <summary>
	/// Replaces JobTitle only when AllowJobTitleChange is set and the pop-up returned a title that
	/// is not null, empty or whitespace; otherwise the current title stays.
	/// </summary>
	public void VerifyTitleChange(PopUpResult popUpResult)
	{
		if (Settings.AllowJobTitleChange && !string.IsNullOrWhiteSpace(popUpResult.NewJobTitle))
		{
			JobTitle = popUpResult.NewJobTitle;
		}
	}
}

/// <summary>
/// Policy outcomes for the job; PrintJob.HasConversion reads ConvertToMono and ConvertToDuplex from
/// here.
/// </summary>
public class PrintJobPolicyInfo
{
	public bool ConvertToMono { get; set; }
	public bool ConvertToDuplex { get; set; }
	public bool ApplySecurityTag { get; set; }
	public bool AuditJob { get; set; }
	public bool IsAudited { get; set; }
	public bool MonoRequiresUserAction { get; set; }
	public bool DuplexRequiresUserAction { get; set; }
	public bool ShowCost { get; set; }
	public PolicyAllowance PolicyAllowance { get; set; }
	public BlockType BlockReason { get; set; }
	public List<string> AlertMessages { get; set; } = new();
	public int CancellationId { get; set; }
	public int DecimalPlaces { get; set; } = 2;
	public int PolicyId { get; set; }
	public int SavingPercentage { get; set; }
	public bool SaveTonerRuleEnabled { get; set; }
	public bool AllowOfflineMode { get; set; }
	public bool InjectPjlUser { get; set; }
}

public class PrintJobChargeback
{
	public bool ChargebackPopUpEnabled { get; set; }
	public int AccountId { get; set; }
	/// <summary>
	/// Serialized as the enum name rather than its number, and Corporate unless set.
	/// </summary>
	[JsonConverter(typeof(JsonStringEnumConverter))]
	public BillingTarget BillingTarget { get; set; } = BillingTarget.Corporate;
	public bool AllowPrivateAccounts { get; set; }
	public bool AllowEmptyAccounts { get; set; }
	public List<HostChargebackAccount> Accounts { get; set; } = new();
	public PopUpChargebackAliases Aliases { get; set; } = new();
}

public class PrintJobQuotas
{
	public HostQuota Private { get; set; } = new();
	public HostQuota Corporate { get; set; } = new();
	public double JobCost { get; set; }
	public double MonoDiscount { get; set; }
	public double DuplexDiscount { get; set; }
	public double DuplexMonoDiscount { get; set; }
	public QuotaType QuotaType { get; set; } = QuotaType.User;
	public long DebitId { get; set; }
}

/// <summary>
/// Per-job copy of advanced settings. Most defaults come from DefaultSettings, and PopUpExpiration
/// and ContingencyTimeout are converted from seconds into TimeSpan.
/// </summary>
public class JobAdvancedSettings
{
	public bool EnableAuthentication { get; set; }
	public TimeSpan PopUpExpiration { get; set; } = TimeSpan.FromSeconds(DefaultSettings.PopUpExpiration);
	public bool AllowJobTitleChange { get; set; } = DefaultSettings.AllowJobTitleChange;
	public TimeSpan BlockDuplicateJobs { get; set; } = TimeSpan.FromSeconds(0);
	public TimeSpan EcotonerTimeout { get; set; } = TimeSpan.FromMinutes(5);
	public bool DisableEcoToner { get; set; } = DefaultSettings.DisableEcoToner;
	public int BlockCopies { get; set; } = DefaultSettings.BlockCopies;
	public string ForceDomain { get; set; } = string.Empty;
	public bool PinAuthentication { get; set; }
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
	public int MaxPages { get; set; } = DefaultSettings.MaxPages;
	public List<string> ErpUserTokens { get; set; } = new();
	public string ErpTagUser { get; set; } = string.Empty;
	public string ErpNameabilityDomain { get; set; } = string.Empty;
	public bool ErpNamehabilityEnabled { get; set; } = false;
	public bool ShowCostReleaserPrint { get; set; } = DefaultSettings.ShowCostReleaserPrint;
	public bool ReleaserOffline { get; set; } = DefaultSettings.ReleaserOffline;
	/// <summary>
	/// Nullable so that "not set" stays distinct from an explicit false.
	/// </summary>
	public bool? ForceLocalAuthentication { get; set; }
	public bool ForceMonoConversion { get; set; } = DefaultSettings.ForceMonoConversion;
	public bool ForceDuplexConversion { get; set; } = DefaultSettings.ForceDuplexConversion;
	public bool ForceSecurity { get; set; } = DefaultSettings.ForceSecurity;
	public bool DisableParser { get; set; } = DefaultSettings.DisableParser;
	public int MaxTimeAnalyzeFile { get; set; } = DefaultSettings.MaxTimeAnalyzeFile;
	public bool EnablePasswordRemember { get; set; } = DefaultSettings.EnablePasswordRemember;
	public int ContingencyPrinterCache { get; set; } = DefaultSettings.ContingencyPrinterCache;
	public int CloudReleasePrintersCache { get; set; } = DefaultSettings.CloudReleasePrintersCache;
	public bool AuditCorporateJobs { get; set; } = DefaultSettings.AuditCorporateJobs;
	public bool AuditPrivateJobs { get; set; } = DefaultSettings.AuditPrivateJobs;
	public List<User> AuthenticationUserException { get; set; } = new();
	public List<string> AuthenticationDomainException { get; set; } = new();
	public bool SaveSpool { get; set; }
	public bool AllowRemotePorts { get; set; }
	public bool AllowLpdPorts { get; set; }
	public bool EnablePrinterOfflineFallback { get; set; } = DefaultSettings.EnablePrinterOfflineFallback;
	public bool GrayscaleAsColor { get; set; }
	public TimeSpan ContingencyTimeout { get; set; } = TimeSpan.FromSeconds(DefaultSettings.ContingencyTimeout);
	public bool EnableContingencyForSharedPrinters { get; set; } = DefaultSettings.EnableContingencyForSharedPrinters;
}

public class PrintJobSecurePrint
{
	public bool IsReleasedByReleaser { get; set; }
	public bool IsRetainedByReleaser { get; set; }
	public bool IsRetainedByHttp { get; set; }
	public bool LocalSecurePrintEnabled { get; set; }
	public bool OptionalSecurePrint { get; set; }
	public LocalSecurePrintOutput? LocalSecurePrintInfo { get; set; }
	public bool IsRetainedLocally { get; set; }
	public List<User> LocalSecurePrintUserException { get; set; } = new();
	public bool ReleaserContingencyMode { get; set; }
	public string ReleaserContingencyAddress { get; set; } = string.Empty;
	public string LocalRetentionId { get; set; } = string.Empty;
	/// <summary>
	/// DateTime.MinValue means no release time has been recorded.
	/// </summary>
	public DateTime TimeAtReleased { get; set; } = DateTime.MinValue;
}

public class PrintJobSessionMemory
{
	public bool Enabled { get; set; }
	public bool EnabledForThisJob { get; set; }
	public List<string> Expressions { get; set; } = new();
	public TimeSpan TimerApp { get; set; } = TimeSpan.FromSeconds(0);
	/// <summary>
	/// Behavior and Cache are excluded from JSON, so a cloned job gets the default Behavior and a
	/// new, empty Cache from the initializer.
	/// </summary>
	[JsonIgnore]
	public MemorySessionTypes Behavior { get; set; }
	[JsonIgnore]
	public SessionMemoryCachedValue Cache { get; set; } = new();
}

public class JobOsInteropInfo
{
	public PrintSystem PrintSystem { get; set; } = PrintSystem.Unknown;
	public bool IsRedirectedJob { get; set; }
}
