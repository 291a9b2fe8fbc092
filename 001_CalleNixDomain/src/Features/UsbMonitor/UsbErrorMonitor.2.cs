/*
 * Counts USB data collection errors under one lock shared by every method. RegisterError
 * increments the count, HasErrors and TotalErrors read it, and DoCleanup resets it to zero.
 */
namespace CalleNix.Domain.Features.UsbMonitor
{
    public class UsbErrorMonitor : IUsbErrorMonitor
    {
        private readonly object mutex = new();
        private int errorCount;

        public void DoCleanup()
        {
            lock (mutex)
            {
                errorCount = 0;
            }
        }

        public bool HasErrors()
        {
            lock (mutex)
            {
                return errorCount > 0;
            }
        }

        public void RegisterError()
        {
            lock (mutex)
            {
                errorCount++;
            }
        }

        public int TotalErrors()
        {
            lock (mutex)
            {
                return errorCount;
            }
        }
    }
}
