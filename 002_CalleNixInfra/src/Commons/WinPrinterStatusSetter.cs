/*
 * Sends one spooler control command, such as pause, resume or purge, to a named Windows printer
 * and reports whether it took effect.
 */
using Serilog;
using Vanara.InteropServices;
using Vanara.PInvoke;
using static Vanara.PInvoke.WinSpool;

namespace CalleNix.Infra.Commons
{
    public class WinPrinterStatusSetter : IPrinterStatusSetter
    {
        /// <summary>
        /// Combined into 0xC, the same access mask the printer manager uses.
        /// </summary>
        private const uint PrinterAccessAdminister = 0x4;
        private const uint PrinterAccessUse = 0x8;

        /// <summary>
        /// Returns true only when both OpenPrinter and SetPrinter succeed. Open or set failures are
        /// logged with the Win32 error text and exceptions are logged; all of these return false
        /// instead of throwing. The handle is disposed on every path.
        /// </summary>
        public bool SetStatus(string printerName, PRINTER_CONTROL controlCode)
        {
            SafeHPRINTER? hPrinter = null;
            try
            {
                Log.Error("Setting status {0} for printer {1}", controlCode.ToString(), printerName);
                PRINTER_DEFAULTS defaults = new()
                {
                    DesiredAccess = (ACCESS_MASK)(PrinterAccessAdminister | PrinterAccessUse),
                    pDatatype = null,
                    pDevMode = null,
                };
                if (!OpenPrinter(printerName, out hPrinter, defaults) || hPrinter == null || hPrinter.IsInvalid)
                {
                    Win32Error lastError = Kernel32.GetLastError();
                    Log.Error("Failed to open printer while setting the status {0} for printer {1}: {2}", controlCode.ToString(), printerName, lastError.FormatMessage());
                    return false;
                }

                if (!SetPrinter(hPrinter, controlCode))
                {
                    Win32Error lastError = Kernel32.GetLastError();
                    Log.Error("Failed to set the status {0} for printer {1}: {2}", controlCode.ToString(), printerName, lastError.FormatMessage());
                    return false;
                }
                return true;
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Failed to set the status {0} for printer {1}", controlCode.ToString(), printerName);
                return false;
            }
            finally
            {
                hPrinter?.Dispose();
            }
        }
    }
}
