/*
 * Reply from the secure-print releaser carrying the resolved user, job attributes, billing target
 * and the policies to apply. SecurePrintOutputLoader copies most of these onto a PrintJob. Duplex
 * and mono conversion can arrive either as booleans or as entries in ActionToApply. Enum and
 * numeric defaults match SecurePrintInput.
 */
using System.Text.Json.Serialization;
using CalleNix.Domain.Models.ParserModels;

namespace CalleNix.Domain.Models.ReleaserModels;

public class SecurePrintOutput
{
    public string UserName { get; set; } = string.Empty;
    public string Domain { get; set; } = string.Empty;
    public string NroFileName { get; set; } = string.Empty;
    public string NroContent { get; set; } = string.Empty;
    public bool StampLogon { get; set; }
    public bool AuditJobContent { get; set; }
    public bool ConvertToDuplex { get; set; }
    public bool ConvertToMono { get; set; }
    public bool SaveTonerRuleEnabled { get; set; }
    public string QueueName { get; set; } = string.Empty;
    public string StationName { get; set; } = string.Empty;
    public string JobTitle { get; set; } = string.Empty;
    public string EntryQueueName { get; set; } = string.Empty;
    public bool LastPageColor { get; set; }
    public int PagesMono { get; set; }
    public int PagesColor { get; set; }
    public bool Duplex { get; set; }
    public PaperKind PaperSize { get; set; } = PaperKind.A4;
    public int Quality { get; set; } = 300;
    public int Copies { get; set; } = 1;
    [JsonConverter(typeof(JsonStringEnumConverter))]
    public BillingTarget TargetBilling { get; set; } = BillingTarget.Corporate;
    public int TargetAccountId { get; set; }
    /// <summary>
    /// Action names checked by the loader; only exact "ConvertToDuplex" and "ConvertToMono" entries
    /// are looked for.
    /// </summary>
    public List<string> ActionToApply { get; set; } = new();    
    public int SavingPercentage { get; set; }
    /// <summary>
    /// Both are long here, but the loader narrows JobSize to uint and TransactionId to int.
    /// </summary>
    public long JobSize { get; set; }
    public long TransactionId { get; set; }
}
