/*
 * Loads the manufacturer, model and serial from a CUPS USB URI and returns whether it succeeded.
 */
namespace CalleNix.Infra.Usb;

public interface ICupsUsbBasicInfoLoader
{
    bool LoadFromUri(Uri uri, out string manufacturer, out string model, out string serial);
}
