/*
 * Holds a job's cost, its discount figures and its debit id, together with private and corporate
 * quota data. QuotaType starts as User.
 */
using CalleNix.Domain.Models.Settings.Host;

namespace CalleNix.Domain.Models;

public class PrintJobQuotas
{
    public double JobCost { get; set; }
    public double MonoDiscount { get; set; }
    public double DuplexDiscount { get; set; }
    public double DuplexMonoDiscount { get; set; }
    public long DebitId { get; set; }

    public HostQuota Private { get; set; } = new();
    public HostQuota Corporate { get; set; } = new();
    public QuotaType QuotaType { get; set; } = QuotaType.User;
}
