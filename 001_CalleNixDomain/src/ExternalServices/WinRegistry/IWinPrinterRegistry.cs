/*
 * Per-printer registry access: the printer id, its separator file, and reading or writing a named
 * setting. Writes take string values only.
 */
namespace CalleNix.Domain.ExternalServices.WinRegistry
{
    public interface IWinPrinterRegistry
    {
        string GetPrinterId(string printerName);
        string GetSeparatorFile(string printerName);
        object GetValue(string printerName, string settingName);
        void SetValue(string printerName, string key, string value);
    }
}
