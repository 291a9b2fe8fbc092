/*
 * Holds a host reply carrying a list of chargeback accounts, along with result status and error
 * text. It can deep-copy itself and report whether the reply succeeded.
 */
using System.Text.Json;

namespace CalleNix.Domain.Models.HostModels;

public class HostAccessAccounts: ICloneable
{
    public int NewUpdateId { get; set; } 
    public HostRequestResult Result { get; set; }
    public string Version { get; set; } = string.Empty;
    public string ErrorDescription { get; set; } = string.Empty;
    public string ObjectName { get; set; } = string.Empty;

    public List<HostChargebackAccount> Data { get; set; } = [];

    /// <summary>
    /// Deep copy by a System.Text.Json round trip, so only serializable public properties carry
    /// over; a null deserialization result throws JsonException.
    /// </summary>
    public object Clone() => 
            JsonSerializer.Deserialize<HostAccessAccounts>(JsonSerializer.Serialize(this)) ??
            throw new JsonException("Error while cloning HostAccessAccounts");


    /// <summary>
    /// True only when Result is Success and ObjectName exactly equals "Access_Accounts"; an empty
    /// name already fails the equality check.
    /// </summary>
    public bool IsSuccess() => 
                               Result == HostRequestResult.Success && 
                               !string.IsNullOrEmpty(ObjectName) && 
                               ObjectName == "Access_Accounts";
}
