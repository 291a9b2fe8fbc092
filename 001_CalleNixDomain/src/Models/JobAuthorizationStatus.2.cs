namespace CalleNix.Domain.Models;

public enum JobAuthorizationStatus
{
    /// <summary>
    /// old StPolicyIssues 
    /// </summary>
    PolicyIssues = 2,
    /// <summary>
    /// Values are given explicitly, so their order here does not match their numbers.
    /// </summary>
    Success = 0,
    QuotasExceeded = 1
}
