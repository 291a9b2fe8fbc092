/*
 * Pauses the printer on a USB port and returns an IDisposable handle.
 */
namespace CalleNix.Infra.Usb;

public interface IUsbPrinterPauser
{
    IDisposable PauseUsbPrinter(string usbPort);
}
