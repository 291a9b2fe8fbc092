/*
 * Models one print job with its identity, spool data and page counts, plus nested objects for the
 * user, printer, policies, quotas, chargeback, secure print and session memory. Clone makes a deep
 * copy through a JSON round trip and then reattaches PopupUser. The file-name helpers build paths
 * from the numeric JobId. VerifyTitleChange applies a new title from a pop-up when Settings allows
 * it.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.Globalization;
using System.Text.Json;
using System.Text.Json.Serialization;
using Aspose.Pdf;
using CalleNix.Domain.Defaults;
using CalleNix.Domain.Features.PopUps;
using CalleNix.Domain.Models.ParserModels;
using CalleNix.Domain.Models.Settings.Host;

namespace CalleNix.Domain.Models;

public class PrintJob
 : ICloneable
{
    /// <summary>
    /// For DataAnnotations validation, Required rejects null and, on strings, also rejects empty
    /// values unless AllowEmptyStrings is set, as it is on JobTitle and AdditionalOptions.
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

    [Required]
    public int Copies { get; set; } = 1;
    public string ConvertedCupsJobId { get; set; } = string.Empty;
    public string OriginatingHost { get; set; } = string.Empty;
    public string JobUuid { get; set; } = string.Empty;
    public string CupsPdfPath { get; set; } = string.Empty;

    public int Quality { get; set; } = 300;
    public string ConvertedJobOptions { get; set; } = string.Empty;
    /// <summary>
    /// A new job counts one mono page and no color pages, so TotalPages starts at 1.
    /// </summary>
    public int MonoPages { get; set; } = 1;
    public int ColorPages { get; set; } = 0;
    public bool Duplex { get; set; } = default;
    public int MultiUp { get; set; } = 1;
    public uint Size { get; set; } = 1;
    public bool CanShowAlertPopUp { get; set; } = true;
    public double PageWidth { get; set; }
    public double PageHeight { get; set; }
    public PaperKind Paper { get; set; } = PaperKind.A4;
    public LanguageType Language { get; set; }
    public DateTime TimeAtCreation { get; set; } = DateTime.MinValue;
    public DateTime TimeAtProcessing { get; set; } = DateTime.MinValue;
    public User UserInfo { get; set; } = new();
    public PrinterInfo PrinterInfo { get; set; } = new();
    public PrintJobPolicyInfo Policies { get; set; } = new();
    public PrintJobQuotas Quotas { get; set; } = new();
    public PrintJobChargeback Chargeback { get; set; } = new();
    public JobAdvancedSettings Settings { get; set; } = new();
    public PrintJobSecurePrint SecurePrint { get; set; } = new();
	public bool LastPageIsColor { get; set; } = false;
    public PrintJobSessionMemory SessionMemory { get; set; } = new();
    public StampLogon StampLogon { get; set; } = new();

    [JsonIgnore]
    public IPopUpUser PopupUser { get; set; }
    
    [JsonIgnore]
    public Document PdfDocument { get; set; }
    public bool RequestNewCupsJob { get; set; }
    public bool IsQuotaViewerAuth { get; set; }
    public bool OfflineMode { get; set; }
    public JobOsInteropInfo OsInteropInfo { get; set; } = new();

    /// <summary>
    /// Duplex conversion counts only when the job has more than one page. With 1 mono page and 0
    /// color pages, ConvertToDuplex on its own gives false, while ConvertToMono on its own gives
    /// true.
    /// </summary>
    public bool HasConversion => Policies.ConvertToMono || (Policies.ConvertToDuplex && TotalPages > 1);

    public object Clone()
    {
        PrintJob clonedJob = JsonSerializer.Deserialize<PrintJob>(JsonSerializer.Serialize(this));

        // Deserialize yields null only for a JSON null; that case is raised as a JsonException.
        if (clonedJob == null)
        {
            throw new JsonException($"Error while cloning {nameof(PrintJob)}");
        }

        // PopupUser is marked JsonIgnore, so the clone shares the source's instance. PdfDocument
        // is not restored and stays null in the clone.
        clonedJob.PopupUser = PopupUser;

        return clonedJob;
    }

    public int TotalPages => MonoPages + ColorPages;

    /// <summary>
    /// int.Parse throws on an empty or non-numeric JobId. D5 pads the number to five digits, so
    /// JobId 42 with SpoolDir S gives S\00042.spl, joined by a literal backslash.
    /// </summary>
    public string GetSPLFileName()
        => string.Format(CultureInfo.InvariantCulture, "{0}\\{1:D5}.{2}", PrinterInfo.SpoolDir, int.Parse(JobId), "spl");
    public string GetSHDFileName()
        => string.Format(CultureInfo.InvariantCulture, "{0}\\{1:D5}.{2}", PrinterInfo.SpoolDir, int.Parse(JobId), "shd");
    /// <summary>
    /// Uses the same scheme, but places the file under ServiceDefaults.SecurePrintOutputFolder
    /// instead of the printer's spool directory.
    /// </summary>
    public string GetNroFileName()
	    => string.Format(CultureInfo.InvariantCulture, "{0}\\{1:D5}.{2}", ServiceDefaults.SecurePrintOutputFolder, int.Parse(JobId), "nro");

    public void VerifyTitleChange(PopUpResult popUpResult)
    {
        // A null NewJobTitle keeps the current title, but an empty string replaces it.
        if (Settings.AllowJobTitleChange && popUpResult.NewJobTitle != null)
        {
            JobTitle = popUpResult.NewJobTitle;
        }
    }

    public bool IsIgnored { get; set; }
}
