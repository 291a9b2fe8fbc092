/*
 * Declares an asynchronous decision on whether a given manufacturer and model pair should be
 * monitored.
 */
using System.Threading;
using System.Threading.Tasks;

namespace CalleNix.Domain.Features.UsbMonitor;

public interface IUsbRules
{
    Task<bool> ShouldMonitor(string manufacturer, string model, CancellationToken cToken);
}
