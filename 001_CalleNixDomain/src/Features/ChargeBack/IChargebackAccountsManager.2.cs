/*
 * Declares async retrieval of accounts as a nullable result, with a forceSync flag that defaults
 * to false.
 */
using CalleNix.Domain.Models.HostModels;
namespace CalleNix.Domain.Features.ChargeBack;

public interface IChargebackAccountsManager
{
    Task<HostAccessAccounts?> GetAccounts(CancellationToken cToken, bool forceSync = false);
}
