/*
 * Models two host replies: the session result of a user authentication, and a domain list. The
 * session result carries display and billing flags and labels, decimal places, result and error,
 * timeout, allowed account ids, user info, the release-storage quota, and corporate and private
 * quotas. Nested objects and lists start non-null, so they can be read before the reply fills
 * them.
 */
using System.Diagnostics.CodeAnalysis;

namespace CalleNix.Domain.Models;

#nullable disable

public class HostAccessAuthenticateResultToSession
{
    public string       ObjectName {get;set;} = string.Empty;
    public string       Version {get;set;} = string.Empty;
    public bool         EncryptSerialization {get;set;}
    public bool         ShowMFDCosts {get;set;}
    public bool         ShowMFDDenyAlerts {get;set;}
    public bool         ShowMFDQuota {get;set;}
    public bool         BillingPrivateEnable {get;set;}
    public bool         BillingAccountEnable {get;set;}
    public bool         AllowedEmptyAccount {get;set;}
    public string       BillingTargetDisplay {get;set;} = string.Empty;
    public string       AccountDisplay {get;set;} = string.Empty;
    public string       CorporateDisplay {get;set;} = string.Empty;
    public string       EnterpriseName {get;set;} = string.Empty;
    public bool         AllowAddPrepaidCard {get;set;}
    public bool         IsCorporativePrepaidCard {get;set;}
    public bool         HasPrintPolicies {get;set;}
    public bool         HasMFDPolicies {get;set;}
    public int          DecimalPlaces {get;set;}
    public HostRequestResult Result {get;set;}
    public int          ErrorId {get;set;}
    public int          TimeOut {get;set;}
    public string       ErrorDescription {get;set;} = string.Empty;
    public List<int>    AllowedAccounts {get;set;} = new();
    public HostUserAuthInfo UserInfo {get;set;} = new();
    public HostReleaseStorageQuota ReleaseStorageQuota {get;set;} = new();
    public int          LastAccountSyncId {get;set;}
    public HostQuota    CorporateActualQuota {get;set;} = new();
    public HostQuota    PrivateActualQuota {get;set;} = new();
}

public class HostDomainListResult
{
    public string       ObjectName {get;set;} = string.Empty;
    public HostRequestResult   Result {get;set;}
    public string       ErrorDescription {get;set;} = string.Empty;
    public List<string> DomainList {get;set;} = new();
}
