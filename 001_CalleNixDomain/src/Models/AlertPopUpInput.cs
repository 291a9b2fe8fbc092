/*
 * Holds the data for the alert pop-up shown for a print job: page counts, duplex, quality, paper,
 * cost and discounts, display flags driven by policy, and alert messages. LoadJobInfo fills most
 * of these from a PrintJob, applies any forced mono or duplex, and clears quota data. The secure
 * print, quota and conversion sections are left out of the JSON when they are null.
 */
using CalleNix.Domain.Models.ParserModels;
using System.Diagnostics.CodeAnalysis;
using System.Text.Json.Serialization;

namespace CalleNix.Domain.Models;

#nullable disable

[ExcludeFromCodeCoverage]
public class AlertPopUpInput : PopUpInputBase
{
    public int                  MonoPages {get;set;}
    public int                  ColorPages {get;set;}
    public int                  Quality {get;set;} = 300;
    public bool                 Duplex {get;set;}
    public bool                 AllowJobTitleChange {get;set;}
    public bool                 ShowJobCost {get;set;}
    public int                  DecimalPlaces {get;set;} = 3;
    public double               JobCost {get;set;}
    public double               MonoDiscount {get;set;}
    public double               DuplexDiscount {get;set;}
    public double               DuplexMonoDiscount {get;set;}
    public string               PaperName {get;set;} = string.Empty;
    public BlockType            BlockType {get;set;}
    public QuotaValueType       QuotaType {get;set;}
    public AlertMessageIcon     AlertIcon {get;set;}
    public List<string>         AlertMessages {get;set;} = new();
    /// <summary>
    /// Omitted from serialized output when null, so the pop-up gets this section only when a caller
    /// sets it. The same rule applies to Quotas and Conversion below.
    /// </summary>
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]   
    public PopUpSecurePrint     SecurePrint {get;set;}
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]    
    public PopUpQuotasInfo       Quotas {get;set;}
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)] 
    public PopUpConversion      Conversion {get;set;}

    /// <summary>
    /// Fixes the pop-up kind to Alert for every instance.
    /// </summary>
    public AlertPopUpInput() : base(InterfaceType.Alert) {}

    
    /// <summary>
    /// Copies page counts, costs and display settings from the job. Call it before adding quota
    /// data, because it resets Quotas to null and QuotaType to None.
    /// </summary>
    public void LoadJobInfo(PrintJob job, bool forceMono, bool forceDuplex)
    {
        // Page counts are multiplied by copies. With ColorPages 3, MonoPages 7, TotalPages 10 and
        // Copies 2, this gives color 6 and mono 14; with forceMono it gives color 0 and mono 20.
        ColorPages          = (forceMono? 0 : job.ColorPages) * job.Copies;
        MonoPages           = (forceMono? job.TotalPages : job.MonoPages) * job.Copies;
        // Forcing duplex can only turn duplex on; a job that is already duplex stays duplex.
        Duplex              = forceDuplex || job.Duplex;
        MonoDiscount        = job.Quotas.MonoDiscount;
        DuplexDiscount      = job.Quotas.DuplexDiscount;
        DuplexMonoDiscount  = job.Quotas.DuplexMonoDiscount;
        JobCost             = job.Quotas.JobCost;
        PaperName           = job.Paper.ToString();
        PrinterName         = job.PrinterInfo.PrinterName;
        Quality             = job.Quality;
        Quotas              = null;
        QuotaType           = QuotaValueType.None;
        JobTitle            = job.JobTitle;
        DecimalPlaces       = job.Policies.DecimalPlaces;
        // The cost is shown only when the job's policy allowance is not Denied and the policy's
        // ShowCost is true.
        ShowJobCost         = job.Policies.PolicyAllowance != PolicyAllowance.Denied ? job.Policies.ShowCost : false;
    }
}
