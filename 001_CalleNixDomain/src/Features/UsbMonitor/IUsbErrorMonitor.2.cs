/*
 * Declares error tracking: register an error, check whether any exist, read the total count, and
 * clean up.
 */
using CalleNix.Domain.Models;

namespace CalleNix.Domain.Features.UsbMonitor;

public interface IUsbErrorMonitor
{
    void RegisterError();
    bool HasErrors();
    void DoCleanup();
    int TotalErrors();
}
