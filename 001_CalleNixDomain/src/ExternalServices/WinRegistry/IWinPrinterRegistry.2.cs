/*
 * Declares registry access for each printer; reads return object, while writes take strings.
 */
namespace CalleNix.Domain.ExternalServices.WinRegistry;

public interface IWinPrinterRegistry
{
    string GetSeparatorFile(string printerName);

    object GetValue(string printerName, string settingName);

    void SetValue(string printerName, string key, string value);
}
