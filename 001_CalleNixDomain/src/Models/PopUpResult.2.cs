/*
 * Holds what the user entered or chose in a pop-up: credentials and PIN, account choice,
 * conversion choices, a new job title and contingency details.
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
	/// This is the only string here without an initializer, so it can be null;
	/// PrintJob.VerifyTitleChange treats null like an empty title.
	/// </summary>
	public string NewJobTitle { get; set; }
	/// <summary>
	/// A result that is never filled in reads as Cancel.
	/// </summary>
	public UserAction UserAction { get; set; } = UserAction.Cancel;
	public string Pin { get; set; } = string.Empty;
	public string User { get; set; } = string.Empty;
	public string Password { get; set; } = string.Empty;
	public string Domain { get; set; } = string.Empty;
	public string ContingencyName { get; set; } = string.Empty;
	public string ContingencyAddress { get; set; } = string.Empty;
	public string Code { get; set; } = string.Empty;
	public string AccountId { get; set; } = string.Empty;
}
