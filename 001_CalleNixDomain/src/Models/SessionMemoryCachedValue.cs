/*
 * Per-session cache entry holding optional pop-up and secure-print results, an update-pending flag
 * and an expiry time.
 */
using System.Text.Json;


namespace CalleNix.Domain.Models;

public class SessionMemoryCachedValue : ICloneable
{
    /// <summary>
    /// The MinValue default makes a new entry invalid until ValidUntil is set, since IsValid
    /// compares it to local time.
    /// </summary>
    public DateTime ValidUntil { get; set; } = DateTime.MinValue;

    public bool IsValid => DateTime.Now < this.ValidUntil;
    public bool UpdatePending { get; set; } = false;
    public HostUserAuthentication? AuthPopUpCache { get; set; } = null;
    public UserAction? LocalSecurePrintCache { get; set; } = null;
    public PopUpResult? AlertPopUpCache { get; set; } = null;
    public PopUpResult? ChargebackPopUpCache { get; set; } = null;

    /// <summary>
    /// Deep-copies through a JSON round trip, so only JSON-serializable public state survives;
    /// IsValid has no setter and is recomputed from ValidUntil.
    /// </summary>
    public object Clone()
    {
        var json = JsonSerializer.Serialize(this);

        return JsonSerializer.Deserialize<SessionMemoryCachedValue>(json)
            ?? throw new JsonException("Error while cloning SessionMemoryCachedValue");
    }
}
