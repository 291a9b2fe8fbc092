/*
 * Gets host accounts; passing forceSync as true requests a fresh sync.
 */
using CalleNix.Domain.Models.HostModels;

namespace CalleNix.Domain.Features.ChargeBack;

public interface IChargebackAccountsManager
{
    Task<HostAccessAccounts> GetAccounts(CancellationToken cToken, bool forceSync = false);
}
