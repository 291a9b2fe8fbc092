/*
 * Policy levels from Allowed at 0 to Denied at 3. Unlike JobPolicyAllowance, Allowed is 0 and
 * Notify is 1 here.
 */
namespace CalleNix.Domain.Models;

public enum PolicyAllowance
{
    Allowed = 0,
    Notify = 1,
    Warning = 2,
    Denied = 3
}
