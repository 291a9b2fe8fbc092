/*
 * Declares filling a UsbPrinterData by reference from a ClassDevice, returning success.
 */
using CalleNix.Domain.Models;
namespace CalleNix.Infra.Usb;

public interface IWinUsbGenericInfoLoader
{
    bool LoadInformation(ClassDevice device, ref UsbPrinterData usbPrinterData);
}
