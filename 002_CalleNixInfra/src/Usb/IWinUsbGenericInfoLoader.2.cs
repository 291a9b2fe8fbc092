/*
 * Fills USB printer data by ref from a device class entry and returns whether it succeeded.
 */
using CalleNix.Domain.Models;

namespace CalleNix.Infra.Usb;

public interface IWinUsbGenericInfoLoader
{
    bool LoadInformation(ClassDevice device, ref UsbPrinterData usbPrinterData);
}
