/*
 * Declares a try-pattern read of manufacturer, model and serial from a URI.
 */
namespace CalleNix.Infra.Usb;

public interface ICupsUsbBasicInfoLoader
{
    bool LoadFromUri(Uri uri, out string manufacturer, out string model, out string serial);
}
