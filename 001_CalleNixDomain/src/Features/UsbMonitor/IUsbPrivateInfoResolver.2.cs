/*
 * Declares separate resolution of a model string and of a manufacturer string.
 */
namespace CalleNix.Domain.Features.UsbMonitor;

public interface IUsbPrivateInfoResolver
{
    string ResolveModel(string model);
    string ResolveManufacturer(string manufacturer);
}
