/*
 * Holds a job's chargeback pop-up switches, the chosen account id and the list of available
 * accounts. The billing target defaults to Corporate.
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace CalleNix.Domain.Models;

public class PrintJobChargeback
{
    public bool ChargebackPopUpEnabled { get; set; }
    public int AccountId { get; set; }
    public bool AllowPrivateAccounts { get; set; }
    public bool AllowEmptyAccounts { get; set; }
    public List<HostModels.HostChargebackAccount> Accounts { get; set; } = new();

    /// <summary>
    /// Serialized as the enum's name rather than its number.
    /// </summary>
    [JsonConverter(typeof(JsonStringEnumConverter))]
    public BillingTarget BillingTarget { get; set; } = BillingTarget.Corporate;
    public PopUpChargebackAliases Aliases { get; set; } = new();
}
