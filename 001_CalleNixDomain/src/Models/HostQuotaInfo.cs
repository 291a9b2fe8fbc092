/*
 * Models the user and quota data the host returns: logon, domain, token and properties;
 * release-storage limits; and quota balances in two shapes. HostQuota holds int page balances and
 * starts blocked with a page-based quota type. HostResultQuotas holds long balances and starts
 * with every flag false.
 */
using System.Diagnostics.CodeAnalysis;

namespace CalleNix.Domain.Models;

#nullable disable

public class HostUserAuthInfo
{
    public string           Logon {get;set;} = string.Empty;
    public string           Domain {get;set;} = string.Empty;
    public string           AuthenticateToken {get;set;} = string.Empty;
    public HostUserProperties Properties {get;set;} = new();
}

public class HostReleaseStorageQuota
{
    public bool             Enabled {get;set;}
    public long             AllowedTotalBytes {get;set;}
}

public class HostQuota
{
    public bool             Enabled {get;set;}
    /// <summary>
    /// Starts true, so a quota that is never filled in reads as blocking.
    /// </summary>
    public bool             Block {get;set;} = true;
    public QuotaValueType   QuotaType {get;set;} = QuotaValueType.Page;
    public int              PagesColorBalance {get;set;}
    public int              PagesMonoBalance {get;set;}
    public int              PagesBalance {get;set;}
    public double           CostBalance {get;set;}
}

[ExcludeFromCodeCoverage]
public class HostResultQuotas
{
    public bool             Enabled {get;set;}
    public bool             Blocked {get;set;}
    public long             PagesMonoBalance {get;set;}
    public long             PagesColorBalance {get;set;}
    public long             PagesBalance {get;set;}
    public double           CostBalance {get;set;}
    public QuotaValueType   QuotaType {get;set;}
}
