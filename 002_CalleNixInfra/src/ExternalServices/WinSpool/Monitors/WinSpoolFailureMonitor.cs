/*
 * Polls the local print spooler every two seconds by opening a printer handle with no name, and
 * treats a failure with the RPC error code as the spooler being down. On failure it logs, signals
 * a manual-reset event and returns true. GetNotificationHandle exposes that event to native
 * waiters.
 */
using System.ComponentModel;
using Serilog;
using Vanara.PInvoke;
using static Vanara.PInvoke.WinSpool;

namespace CalleNix.Infra.ExternalServices.WinSpool.Monitors;

public class WinSpoolFailureMonitor : IWinSpoolFailureMonitor
{
    private const int rpcErrorCode = 1722;
    /// <summary>
    /// Manual-reset and initially unsignaled, so once set it stays signaled until the next
    /// WaitUntilFailure resets it.
    /// </summary>
    private readonly Kernel32.SafeEventHandle cancelEvent = Kernel32.CreateEvent(null, true, false);

    public async Task<bool> WaitUntilFailure(CancellationToken cToken)
    {
        Kernel32.ResetEvent(this.cancelEvent);

        while (!cToken.IsCancellationRequested)
        {
            if (IsFailed())
            {
                Log.Error("The windows spooler stopped working: {0}", Kernel32.GetLastError().FormatMessage());
                Kernel32.SetEvent(cancelEvent);
                return true;
            }

            // Task.Delay throws when the token is cancelled mid-wait, so cancellation usually ends
            // in an exception rather than returning false.
            await Task.Delay(TimeSpan.FromSeconds(2), cToken);
        }

        return false;
    }

    public bool IsFailed()
    {
        SafeHPRINTER? pHandle = null;
        try
        {
            var success = OpenPrinter(null, out pHandle);
            // Only the RPC error counts as failure; any other error returns false.
            if (!success && Kernel32.GetLastError() == rpcErrorCode)
                return true;
        }
        catch (Win32Exception expt) when (expt.NativeErrorCode == rpcErrorCode)
        {
            return true;
        }
        catch
        {
            // ignored
        }
        finally
        {
            pHandle?.Dispose();
        }
        return false;
    }

    #region Helper

    Kernel32.SafeEventHandle IWinSpoolFailureMonitor.GetNotificationHandle()
    {
        return this.cancelEvent;
    }

    #endregion
}
