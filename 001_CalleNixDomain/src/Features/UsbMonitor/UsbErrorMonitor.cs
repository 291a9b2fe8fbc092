/*
 * Thread-safe counter of USB collection errors. DoCleanup resets it to zero, and HasErrors reports
 * whether any were counted since.
 */
namespace CalleNix.Domain.Features.UsbMonitor;

public class UsbErrorMonitor : IUsbErrorMonitor {
    private readonly object mutex = new object();

    private int errorCount;

    public void DoCleanup() {
        lock (mutex) {
            errorCount = 0;
        }
    }

    public bool HasErrors() {
        lock (mutex) {
            return errorCount > 0;
        }
    }

    public void RegisterError() {
        lock (mutex) {
            ++errorCount;
        }
    }

    public int TotalErrors() {
        lock (mutex) {
            return errorCount;
        }
    }
}
