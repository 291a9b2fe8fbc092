/*
 * Reports spooler failure through an event handle, an awaitable wait and an immediate check.
 */
using Vanara.PInvoke;

namespace CalleNix.Infra.ExternalServices.WinSpool.Monitors;

public interface IWinSpoolFailureMonitor
{
    Kernel32.SafeEventHandle GetNotificationHandle();
    Task<bool> WaitUntilFailure(CancellationToken cToken);
    bool IsFailed();
}
