/*
 * Returns a user's private and corporate quotas with the decimal places for display, identity,
 * quota type and whether authentication is interactive. Error is left out of JSON output when it
 * is null, so a result without an error carries no Error field.
 */
using System.Text.Json.Serialization;
using CalleNix.Domain.Models.Settings.Host;

namespace CalleNix.Domain.Models;

public class QuotaViewerResult
{
    public int DecimalPlaces { get; set; }
    public HostQuota Private { get; set; } = new();
    public HostQuota Corporate { get; set; } = new();
    public string SessionId { get; set; } = string.Empty;
    public string UserName { get; set; } = string.Empty;
    public string DomainName { get; set; } = string.Empty;
    public QuotaType QuotaType { get; set; }
    public bool InteractiveAuth { get; set; }

    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public string? Error { get; set; }
}
