/*
 * Reads spool folder locations from the print registry. GetDefaultSpoolDir returns the
 * machine-wide folder. GetPrinterSpoolDir returns a printer's own folder, or falls back to the
 * default passed in, which lets the default be read once and reused for each printer.
 */
using CalleNix.Domain.Commons;
using CalleNix.Domain.Commons.Exceptions;
using CalleNix.Domain.ExternalServices.WinRegistry;

namespace CalleNix.Infra.ExternalServices.WinSpool
{
    public class SpoolDirUtils : ISpoolDirUtils
    {
        private readonly IRegistryHelper registryHelper;

        public SpoolDirUtils(IRegistryHelper registryHelper)
        {
            this.registryHelper = registryHelper;
        }

        public string GetDefaultSpoolDir()
        {
            string registryPath = "HKEY_LOCAL_MACHINE\\SYSTEM\\CurrentControlSet\\Control\\Print\\Printers";
            string strResult = (string)registryHelper.GetValue(registryPath, "DefaultSpoolDirectory", "");
            if (strResult == null)
            {
                throw new JobProcessException("Could not determine the default Spool Directory");
            }

            return strResult;
        }

        /// <summary>
        /// printerName goes straight into the key path. An empty or missing SpoolDirectory value
        /// falls through to defaultSpoolDir.
        /// </summary>
        public string GetPrinterSpoolDir(string printerName, string defaultSpoolDir)
        {
            string registryPath = $"HKEY_LOCAL_MACHINE\\SYSTEM\\CurrentControlSet\\Control\\Print\\Printers\\{printerName}";
            string spoolDirResult = (string)registryHelper.GetValue(registryPath, "SpoolDirectory", "");
            if (!string.IsNullOrEmpty(spoolDirResult))
            {
                return spoolDirResult;
            }

            return defaultSpoolDir;
        }
    }
}
