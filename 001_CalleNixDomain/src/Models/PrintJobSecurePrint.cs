/*
 * Tracks a job's secure-print state: whether the releaser released or retained it, local
 * secure-print settings and user exceptions, and releaser contingency details.
 */
using System.Collections.Generic;
using CalleNix.Domain.Models.ReleaserModels;

namespace CalleNix.Domain.Models;

public class PrintJobSecurePrint
{
    public bool IsReleasedByReleaser { get; set; }
    public bool IsRetainedByReleaser { get; set; }
    public bool LocalSecurePrintEnabled { get; set; }
    public bool OptionalSecurePrint { get; set; }
	public List<User> LocalSecurePrintUserException { get; set; } = [];
	public bool IsRetainedLocally { get; set; }
	/// <summary>
	/// Has no initializer, so it stays null until something assigns it.
	/// </summary>
	public LocalSecurePrintOutput LocalSecurePrintInfo { get; set; }
	public bool ReleaserContingencyMode { get; set; }
	public string ReleaserContingencyAddress { get; set; } = string.Empty;
}
