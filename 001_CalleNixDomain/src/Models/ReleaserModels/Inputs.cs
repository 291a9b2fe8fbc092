/*
 * Request bodies for the releaser API. One asks for a held job to be released to a printer, with
 * billing, quota and conversion options. The other asks for a held job to be deleted from a queue.
 */
using System.ComponentModel.DataAnnotations;
using System.Text.Json.Serialization;
using CalleNix.Domain.Commons.Exceptions;
using CalleNix.Domain.Models.ParserModels;

namespace CalleNix.Domain.Models.ReleaserModels;

public class ReleaseJobApiInput
{
    [Required]
    public int JobId { get; set; }
    public int TargetAccountID { get; set; }
    public int SavingPercentage { get; set; }
    public long QuotaTransactionID { get; set; }
    [Required]
    public string PrinterIPAddress { get; set; } = string.Empty;

    /// <summary>
    /// The enum goes over the wire as its member name under the JSON key TagetBilling. Renaming
    /// either one changes what clients must send.
    /// </summary>
    [JsonConverter(typeof(JsonStringEnumConverter))]
    [JsonPropertyName("TagetBilling")]
    public BillingTarget TargetBilling { get; set; } = BillingTarget.Corporate;

    public string PrinterManufacturer { get; set; } = string.Empty;

    public string PrinterModel { get; set; } = string.Empty;
    public string SaveTonerRuleEnabled { get; set; } = string.Empty;
    public string StampLogon { get; set; } = string.Empty;
    public string ConvertToDuplex { get; set; } = string.Empty;
    public string ConvertToMono { get; set; } = string.Empty;
}

public class DeleteJobApiInput
{
    [Required]
    public int JalvaTecID { get; set; }
    [Required]
    public string QueueName { get; set; } = string.Empty;
    [Required]
    public int JobId { get; set; }
    public string Version { get; set; } = string.Empty;
}
