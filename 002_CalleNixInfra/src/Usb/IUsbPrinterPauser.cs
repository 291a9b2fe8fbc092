/*
 * Declares pausing a USB printer by port, returning an IDisposable handle.
 */
namespace CalleNix.Infra.Usb;

public interface IUsbPrinterPauser
{
    IDisposable PauseUsbPrinter(string usbPort);
}
