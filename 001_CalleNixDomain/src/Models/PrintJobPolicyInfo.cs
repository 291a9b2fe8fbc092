/*
 * Holds the result of checking a job against policy: conversions, security tag and audit flags,
 * the allowance and block reason, alert texts and cost display settings.
 */
using System.Collections.Generic;

namespace CalleNix.Domain.Models;

public class PrintJobPolicyInfo
{
    /// <summary>
    /// PrintJob.HasConversion reads ConvertToMono and ConvertToDuplex.
    /// </summary>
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
    /// <summary>
    /// Defaults to two decimal places.
    /// </summary>
    public int DecimalPlaces { get; set; } = 2;
    public int PolicyId { get; set; }
    public int SavingPercentage { get; set; }
    public bool SaveTonerRuleEnabled { get; set; }

    public bool AllowOfflineMode { get; set; } = false;
}
