/*
 * Models the host's reply to a job-cost check: the overall result and error, and a list whose
 * entries each hold only a job cost.
 */
using System.Diagnostics.CodeAnalysis;

namespace CalleNix.Domain.Models;

#nullable disable

public class HostJobCostInfo
{
    public double       JobCost {get;set;}
}

[ExcludeFromCodeCoverage]
public class HostJobCostResult
{
    public string       Version {get;set;} = string.Empty;
    public string       ObjectName {get;set;} = string.Empty;
    public HostRequestResult    Result {get;set;}
    public int          ErrorId {get;set;}
    public string       ErrorDescription {get;set;} = string.Empty;
    public List<HostJobCostInfo> JobAuthorizationList {get;set;} = new();
}
