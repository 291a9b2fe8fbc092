/*
 * One chargeback account from the host: numeric id, name and code.
 */
namespace CalleNix.Domain.Models.HostModels;

public class HostChargebackAccount
{
    public int AccountID { get; set; }
    public string Name { get; set; } = string.Empty;
    public string Code { get; set; } = string.Empty;
}
