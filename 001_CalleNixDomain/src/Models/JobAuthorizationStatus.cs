namespace CalleNix.Domain.Models;

/// <summary>
/// Defines job acceptance status.
/// </summary>
[Serializable]
public enum JobAuthorizationStatus
{
    /// <summary>
    /// Members are listed out of numeric order; Success is 0 and is the default.
    /// </summary>
    PolicyIssues = 2,
    Success = 0,    
    QuotasExceeded = 1  
}
