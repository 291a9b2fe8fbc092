/*
 * Carries the user's pop-up choices back to the job: credentials, conversions, account choice,
 * contingency details, a code and an optional new title.
 */
using System.Diagnostics.CodeAnalysis;

namespace CalleNix.Domain.Models;

[ExcludeFromCodeCoverage]
public class PopUpResult
{
    public bool HasChanges { get; set; }
    public bool RememberCredentials { get; set; }
    public bool ConvertToMono { get; set; }
    public bool ConvertToDuplex { get; set; }
    public bool CorporateAccount { get; set; }
    public bool PrivateAccount { get; set; }
    /// <summary>
    /// The only string here with no default, so it starts null; PrintJob.VerifyTitleChange treats
    /// null as no title change.
    /// </summary>
    public string NewJobTitle { get; set; }

    /// <summary>
    /// Starts as Cancel, so a result that is never filled in reads as a cancelled action.
    /// </summary>
    public UserAction UserAction { get; set; } = UserAction.Cancel;
    public string Pin { get; set; } = string.Empty;
    public string User { get; set; } = string.Empty;
    public string Password { get; set; } = string.Empty;
    public string Domain { get; set; } = string.Empty;
    public string ContingencyName { get; set; } = string.Empty;
    public string ContingencyAddress { get; set; } = string.Empty;
    public string Code { get; set; } = string.Empty;
}
