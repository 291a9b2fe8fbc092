/*
 * Reads and writes values under a printer's key in the Windows spooler registry branch through an
 * injected registry helper. Each method builds the path as the Printers key plus a backslash and
 * the printer name.
 */
using CalleNix.Domain.ExternalServices.WinRegistry;

namespace CalleNix.Infra.ExternalServices.WinSpool
{
    public class WinPrinterRegistry : IWinPrinterRegistry
    {
        private readonly IRegistryHelper registryHelper = null;
        /// <summary>
        /// The path includes the root hive name because the registry helper receives the full path
        /// as one string.
        /// </summary>
        private const string printersKey = @"HKEY_LOCAL_MACHINE\SYSTEM\CurrentControlSet\Control\Print\Printers";

        public WinPrinterRegistry (IRegistryHelper registryHelper)
        {
            this.registryHelper = registryHelper;
        }

        public string GetSeparatorFile(string printerName)
        {
            object result = registryHelper.GetValue($@"{printersKey}\{printerName}", "Separator File");
            // A missing, empty or whitespace-only Separator File value all give an empty string; a
            // non-string value would make the cast throw.
            return result == null ? 
                string.Empty : 
                !string.IsNullOrWhiteSpace((string)result) ? 
                    (string)result 
                    : string.Empty;
        }

        public void SetValue(string printerName, string key, string value)
        {
            // The switch has only a default case, so every key is written unchanged as a string
            // value.
            switch (key)
            {
                default:
                    registryHelper.SetValue($@"{printersKey}\{printerName}", key, value);
                    break;
            }
        }

        public object GetValue(string printerName, string settingName)
        {
            return registryHelper.GetValue($@"{printersKey}\{printerName}", settingName);
        }
    }
}
