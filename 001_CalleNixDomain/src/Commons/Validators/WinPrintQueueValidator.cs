/*
 * Checks Windows print queues through the WinSpool adapter, returning FluentResults results whose
 * first error carries an ErrorCodes entry. Each method opens the printer with administer and use
 * rights, releases the handle in a finally block, and maps failures to codes: a queue that cannot
 * be opened or, for the driver check, a driver name that differs.
 */
using CalleNix.Domain.Commons.Exceptions;
using CalleNix.Domain.Defaults;
using CalleNix.Domain.ExternalServices.WinSpool;
using Serilog;
using System;
using System.Runtime.InteropServices;
using Vanara.PInvoke;

namespace CalleNix.Domain.Commons.Validators
{
    public class WinPrintQueueValidator : IPrintQueueValidator
    {
        private readonly IWinSpoolAdapter winSpoolAdapter;

        public WinPrintQueueValidator(IWinSpoolAdapter winSpoolAdapter)
        {
            this.winSpoolAdapter = winSpoolAdapter;
        }

        /// <summary>
        /// Blank or whitespace names fail with InvalidPrintQueueName without touching the spooler;
        /// a printer that opens is closed again at once, since only opening it is tested.
        /// </summary>
        public FluentResults.Result ValidatePrintQueue(string printerName)
        {
            if (string.IsNullOrWhiteSpace(printerName))
            {
                return FluentResults.Result.Fail(new FluentResults.Error(string.Empty)
                                    .WithMetadata("ErrorCode", ErrorCodes.InvalidPrintQueueName));
            }

            var printerDefaults = new WinSpool.PRINTER_DEFAULTS()
            {
                DesiredAccess = (ACCESS_MASK)(WinSpool.PrinterAccessRights.PRINTER_ACCESS_ADMINISTER | WinSpool.PrinterAccessRights.PRINTER_ACCESS_USE),
                pDevMode = null,
                pDatatype = null,
            };

            WinSpool.SafeHPRINTER safeHPrinter = null;      
            try
            {
                if (winSpoolAdapter.OpenPrinter(printerName, out safeHPrinter, printerDefaults) == false)
                {
                    // Read immediately after the failed open so no other call replaces the error
                    // value.
                    var lastError = Marshal.GetLastWin32Error();
                    Log.Error("Could not open printer {0}: {1}", printerName, lastError);

                    return FluentResults.Result.Fail(new FluentResults.Error(string.Empty)
                                        .WithMetadata("ErrorCode", ErrorCodes.RealPrintQueueNotFound));
                }
            }
            finally
            {
                // The null-conditional covers a handle left null.
                safeHPrinter?.Dispose();
            }

            return FluentResults.Result.Ok();
        }

        /// <summary>
        /// A blank name fails with PrintQueueNotFound here, not InvalidPrintQueueName as in
        /// ValidatePrintQueue.
        /// </summary>
        public FluentResults.Result ValidatePrinterDriver(string printerName, string expectedPrinterDriver)
        {
            if (string.IsNullOrWhiteSpace(printerName))
            {
                return FluentResults.Result.Fail(new FluentResults.Error(string.Empty)
                                    .WithMetadata("ErrorCode", ErrorCodes.PrintQueueNotFound));
            }

            // The Driverless value throws NotImplementedException before the spooler is opened,
            // rather than returning a failed result, so it reaches callers as an exception.
            if (expectedPrinterDriver == ServiceDefaults.Driverless)
            {
                throw new NotImplementedException("IPP printing is not supported");
            }

            var printerDefaults = new WinSpool.PRINTER_DEFAULTS()
            {
                DesiredAccess = (ACCESS_MASK)(WinSpool.PrinterAccessRights.PRINTER_ACCESS_ADMINISTER | WinSpool.PrinterAccessRights.PRINTER_ACCESS_USE),
                pDevMode = null,
                pDatatype = null,
            };

            WinSpool.SafeHPRINTER safeHPrinter = null;

            try
            {
                var isOpen = winSpoolAdapter.OpenPrinter(printerName, out safeHPrinter, printerDefaults);

                if (!isOpen)
                {
                    var lastError = Marshal.GetLastWin32Error();
                    Log.Error("Could not open printer: '{0}'. Error code: {1}", printerName, lastError);

                    return FluentResults.Result.Fail(new FluentResults.Error(string.Empty)
                                        .WithMetadata("ErrorCode", ErrorCodes.PrintQueueNotFound));
                }

                // Any exception from reading the printer info or comparing the driver name,
                // including a null pDriverName, is caught below and reported as
                // PrintQueueNotFound.
                var pi = winSpoolAdapter.GetPrinter(safeHPrinter);

                // Exact, case-sensitive comparison: a driver "Driver A" against expected "driver
                // a" fails.
                var hasCorrectDriver = pi.pDriverName.Equals(expectedPrinterDriver, StringComparison.InvariantCulture);
                if (hasCorrectDriver)
                {
                    return FluentResults.Result.Ok();
                }
            }
            catch (Exception e)
            {
                Log.Error(e, "Could not find printer: '{0}'", printerName);
                return FluentResults.Result.Fail(new FluentResults.Error(string.Empty)
                                    .WithMetadata("ErrorCode", ErrorCodes.PrintQueueNotFound));
            }
            finally
            {
                safeHPrinter?.Dispose();
            }

            // Reached only when the printer opened but its driver differs from the expected one.
            return FluentResults.Result.Fail(new FluentResults.Error(string.Empty)
                                .WithMetadata("ErrorCode", ErrorCodes.WrongDriver));
        }
    }
}
