/*
 * Account record with numeric ID, name and code, defaulting strings to empty.
 */
namespace CalleNix.Domain.Models.HostModels;

public class HostChargebackAccount {
    public int AccountID { get; set; }
    public string Name { get; set; } = string.Empty;
    public string Code { get; set; } = string.Empty;            
}
