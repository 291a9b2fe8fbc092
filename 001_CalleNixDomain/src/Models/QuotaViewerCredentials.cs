/*
 * Identifies a user by logon and domain, both marked Required; SessionId is optional and defaults
 * empty.
 */
using System.ComponentModel.DataAnnotations;

namespace CalleNix.Domain.Models;

public class QuotaViewerCredentials
{
    [Required]
    public string Logon { get; set; } = string.Empty;

    [Required]
    public string DomainName { get; set; } = string.Empty;

    public string SessionId { get; set; } = string.Empty;
}
