/*
 * Models the host's reply to a print request: the overall result and error, corporate and private
 * quota balances, forced color and toner-saving settings, and a list of job authorizations. Each
 * authorization holds a job's cost, discounts, policy allowance, message and policy actions. The
 * nested ActionInfo holds the type, notify value and behavior of one policy action. List and quota
 * members start non-null.
 */
using System.Diagnostics.CodeAnalysis;

namespace CalleNix.Domain.Models;

#nullable disable

[ExcludeFromCodeCoverage]
public class HostJobAuthorization
{
    public int                  JobId {get;set;}
    public long                 TransactionId {get;set;}
    public int                  PolicyDeniedId {get;set;}
    public double               JobCost {get;set;}
    public double               DuplexDiscount {get;set;}
    public double               MonoDiscount {get;set;}
    public double               DuplexMonoDiscount {get;set;}
    public string               PolicyMessage {get;set;} = string.Empty;
    public PolicyAllowance      PolicyAllowance {get;set;}
    public List<HostPolicyAction>   PolicyActions {get;set;} = new();
}

[ExcludeFromCodeCoverage]
public class HostPolicyAction
{
    public ActionInfo           Action {get;set;} = new();

    [ExcludeFromCodeCoverage]
    public class ActionInfo
    {
        public string           ActionType {get;set;} = string.Empty;
        public int              Notify {get;set;}
        public string           Behavior {get;set;} = string.Empty;
    }
}

[ExcludeFromCodeCoverage]
public class HostPrintResult
{
    public string               Version {get;set;} = string.Empty;
    public string               ObjectName {get;set;} = string.Empty;
    public HostRequestResult    Result {get;set;}
    public int                  ErrorId {get;set;}
    public string               ErrorDescription {get;set;} = string.Empty;
    public HostResultQuotas     CorporateActualQuota {get;set;} = new();
    public HostResultQuotas     PrivateActualQuota {get;set;} = new();
    /// <summary>
    /// Each entry carries the job id, transaction id, cost, discounts and policy outcome for one
    /// job.
    /// </summary>
    public List<HostJobAuthorization> JobAuthorizationList {get;set;} = new();
    public HostForceColor       ForceColor {get;set;}
    public int                  SavingPercentage {get;set;}
    public bool                 SaveTonerRuleEnabled {get;set;}
    public JobAuthorizationStatus JobAuthorizationStatus {get;set;}
}
