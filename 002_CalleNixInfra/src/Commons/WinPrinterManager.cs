/*
 * Applies the agent's spooler settings to Windows printers through winspool. ConfigurePrinter
 * opens a printer with administer and use rights, reads its PRINTER_INFO_5 attributes and adjusts
 * the flags the agent needs. It writes them back only when something changed, and can also patch a
 * driver data blob. ChangePort uses the same read-modify-write to point a printer at another port.
 * Both methods share one static semaphore, so no two updates run at once across instances;
 * failures are logged rather than thrown.
 */
using System.Runtime.InteropServices;
using CalleNix.Domain.Commons;
using CalleNix.Domain.Features.Settings;
using CalleNix.Domain.Models;
using CalleNix.Domain.Models.Settings;
using Microsoft.Extensions.Options;
using Serilog;
using Vanara.PInvoke;
using static Vanara.PInvoke.WinSpool;
using Vanara.InteropServices;

namespace CalleNix.Infra.Commons
{
    public class WinPrinterManager : IWinPrinterManager
    {
        /// <summary>
        /// Combined as 0x4 | 0x8 = 0xC when opening a printer.
        /// </summary>
        private const uint PrinterAccessAdminister = 0x4;
        private const uint PrinterAccessUse = 0x8;

        private static readonly SemaphoreSlim semaphore = new(1, 1);
        private readonly IOptionsMonitor<AgentSettings> agentSettings;
        private readonly IDisableAdvancedSettingsFeature disableAdvancedSettingsFeature;
        /// <summary>
        /// Records per instance when each printer name was last configured; it is only read and
        /// written while the semaphore is held.
        /// </summary>
        private readonly Dictionary<string, DateTime> lastChanges = [];

        public WinPrinterManager(IOptionsMonitor<AgentSettings> agentSettings, IDisableAdvancedSettingsFeature disableAdvancedSettingsFeature)
        {
            this.agentSettings = agentSettings;
            this.disableAdvancedSettingsFeature = disableAdvancedSettingsFeature;
        }

        public void ConfigurePrinter(PrinterInfo printerInfo)
        {
            // The lifted ! keeps null. EnableAccounting true continues, false returns, and null
            // lets DisableAccounting decide.
            if (!printerInfo.EnableAccounting ?? agentSettings.CurrentValue.DisableAccounting)
            {
                return;
            }

            SafeHPRINTER? hPrinter = null;
            try
            {
                semaphore.Wait();
                // A printer configured less than a minute ago is skipped. Returning here still
                // runs the finally block, which releases the semaphore. A name never seen gets
                // DateTime.MinValue and always proceeds.
                DateTime lastChange = lastChanges.GetValueOrDefault(printerInfo.PrinterName, DateTime.MinValue);
                if (DateTime.Now.Subtract(lastChange).TotalMinutes < 1)
                {
                    return;
                }

                PRINTER_DEFAULTS defaults = new()
                {
                    DesiredAccess = (ACCESS_MASK)(PrinterAccessAdminister | PrinterAccessUse),
                    pDatatype = null,
                    pDevMode = null,
                };
                // A failed open returns before the timestamp is recorded, so the next call retries
                // at once.
                if (!OpenPrinter(printerInfo.PrinterName, out hPrinter, defaults) || hPrinter == null || hPrinter.IsInvalid)
                {
                    Log.Error("Failed to open printer while configuring printer {0}", printerInfo.PrinterName);
                    return;
                }

                PRINTER_INFO_5 printerInfo5 = GetPrinter<PRINTER_INFO_5>(hPrinter);
                bool mustSet = false;
                // Flags are corrected one by one on the local copy, and mustSet records whether
                // any changed. Kept jobs are removed, and so is bidirectional support when the
                // setting asks for it. Complete-first spooling and queued printing are switched
                // on.
                if (printerInfo5.Attributes.HasFlag(PRINTER_ATTRIBUTE.PRINTER_ATTRIBUTE_KEEPPRINTEDJOBS))
                {
                    mustSet = true;
                    printerInfo5.Attributes &= ~PRINTER_ATTRIBUTE.PRINTER_ATTRIBUTE_KEEPPRINTEDJOBS;
                }

                if (printerInfo5.Attributes.HasFlag(PRINTER_ATTRIBUTE.PRINTER_ATTRIBUTE_ENABLE_BIDI))
                {
                    if (printerInfo.DisableBiDirectional ?? agentSettings.CurrentValue.DisableBiDirectional)
                    {
                        mustSet = true;
                        printerInfo5.Attributes &= ~PRINTER_ATTRIBUTE.PRINTER_ATTRIBUTE_ENABLE_BIDI;
                    }
                }

                if (!printerInfo5.Attributes.HasFlag(PRINTER_ATTRIBUTE.PRINTER_ATTRIBUTE_DO_COMPLETE_FIRST))
                {
                    mustSet = true;
                    printerInfo5.Attributes |= PRINTER_ATTRIBUTE.PRINTER_ATTRIBUTE_DO_COMPLETE_FIRST;
                }

                if (!printerInfo5.Attributes.HasFlag(PRINTER_ATTRIBUTE.PRINTER_ATTRIBUTE_QUEUED))
                {
                    mustSet = true;
                    printerInfo5.Attributes |= PRINTER_ATTRIBUTE.PRINTER_ATTRIBUTE_QUEUED;
                }

                // Raw-only is only ever added, never cleared, and only when the feature reports
                // itself enabled for this printer.
                if (!printerInfo5.Attributes.HasFlag(PRINTER_ATTRIBUTE.PRINTER_ATTRIBUTE_RAW_ONLY)
                    && disableAdvancedSettingsFeature.IsEnabled(printerInfo))
                {
                    mustSet = true;
                    printerInfo5.Attributes |= PRINTER_ATTRIBUTE.PRINTER_ATTRIBUTE_RAW_ONLY;
                }

                // The timestamp is set before SetPrinter, so a failed write still holds off
                // retries for a minute.
                lastChanges[printerInfo.PrinterName] = DateTime.Now;
                if (mustSet && !SetPrinter(hPrinter, ref printerInfo5))
                {
                    Win32Error lastError = Kernel32.GetLastError();
                    Log.Error("Error configuring printer {0}: {1}", printerInfo.PrinterName, lastError);
                }

                // The driver patch runs on every non-throttled call that requests it, even when no
                // attribute changed or SetPrinter failed.
                if (printerInfo.ConfigurePcl6SamsungDriver)
                {
                    ConfigurePclDriver(hPrinter);
                }
            }
            catch (Exception ex)
            {
                Log.Error("Error configuring printer {0}: {1}", printerInfo.PrinterName, ex);
            }
            finally
            {
                hPrinter?.Dispose();
                semaphore.Release();
            }
        }

        /// <summary>
        /// Reads the "PrinterData" value in two passes. The first uses an empty buffer to learn the
        /// size, and the second reads into an unmanaged buffer of that size. A zero size means
        /// nothing is done.
        /// </summary>
        private static void ConfigurePclDriver(SafeHPRINTER hPrinter)
        {
            GetPrinterData(hPrinter, "PrinterData", out REG_VALUE_TYPE lpType, default, 0, out uint pcbData);
            if (pcbData == 0)
            {
                return;
            }

            IntPtr pData = Marshal.AllocHGlobal((int)pcbData);
            try
            {
                Win32Error lastError = GetPrinterData(hPrinter, "PrinterData", out _, pData, pcbData, out _);
                byte[] data = new byte[(int)pcbData];
                Marshal.Copy(pData, data, 0, (int)pcbData);
                if (lastError != Win32Error.ERROR_SUCCESS)
                {
                    Log.Error("Error on GetPrinterData while configuring Samsung driver: {0}", lastError.FormatMessage());
                }
                else
                {
                    // Only the byte at offset 16 is changed, from 0 to 1, and the whole blob is
                    // written back as REG_BINARY. A blob of 16 bytes or fewer throws here, and
                    // ConfigurePrinter catches and logs it.
                    if (data[16] == 0)
                    {
                        data[16] = 1;
                        lastError = SetPrinterData(hPrinter, "PrinterData", REG_VALUE_TYPE.REG_BINARY, data, data.Length);
                        if (lastError != Win32Error.ERROR_SUCCESS)
                        {
                            Log.Error("Error on SetPrinterData while configuring Samsung driver: {0}", lastError.FormatMessage());
                        }
                    }
                }
            }
            finally
            {
                Marshal.FreeHGlobal(pData);
            }
        }

        /// <summary>
        /// Unlike ConfigurePrinter, this is neither throttled nor recorded in the timestamps. Every
        /// other PRINTER_INFO_5 field is written back as read, so only the port name changes.
        /// </summary>
        public void ChangePort(string printerName, string newPort)
        {
            SafeHPRINTER? hPrinter = null;
            try
            {
                semaphore.Wait();
                PRINTER_DEFAULTS defaults = new()
                {
                    DesiredAccess = (ACCESS_MASK)(PrinterAccessAdminister | PrinterAccessUse),
                    pDatatype = null,
                    pDevMode = null,
                };
                if (!OpenPrinter(printerName, out hPrinter, defaults) || hPrinter == null || hPrinter.IsInvalid)
                {
                    Log.Error("Failed to open printer while changing port for printer {0}", printerName);
                    return;
                }

                PRINTER_INFO_5 printerInfo5 = GetPrinter<PRINTER_INFO_5>(hPrinter);

                printerInfo5.pPortName = newPort;

                if (!SetPrinter(hPrinter, ref printerInfo5))
                {
                    Win32Error lastError = Kernel32.GetLastError();
                    Log.Error("Error change port for printer {0}: {1}", printerName, lastError);
                }
            }
            catch (Exception ex)
            {
                Log.Error("Error change port for printer {0}: {1}", printerName, ex);
            }
            finally
            {
                hPrinter?.Dispose();
                semaphore.Release();
            }
        }
    }
}
