/*
 * Deletes a named Windows print queue by opening it with full access and calling the spooler's
 * DeletePrinter. Errors are logged and reported as a failed Result carrying the
 * DeleteLocalQueueFail error code, never as exceptions.
 */
using FluentResults;
using CalleNix.Domain.Commons;
using CalleNix.Domain.Commons.Exceptions;
using CalleNix.Domain.Features.Loggers;
using CalleNix.Infra.Commons;
using Vanara.Extensions;
using Vanara.PInvoke;
using static Vanara.PInvoke.WinSpool;

namespace CalleNix.Infra.ExternalServices.WinSpool
{
    public class WinPrintQueueDeleter : IPrintQueueDeleter
    {
        public Result DeletePrinter(string printerName)
        {
            SafeHPRINTER? hPrinter = null;
            ServerLog.Debug("Deleting printer {0}", printerName);
            try
            {
                // PRINTER_ALL_ACCESS is requested because DeletePrinter needs a handle with delete
                // rights on the printer.
                var defaults = new PRINTER_DEFAULTS { DesiredAccess = (ACCESS_MASK)(uint)AccessRights.PRINTER_ALL_ACCESS, pDatatype = null, pDevMode = null };
                if (!OpenPrinter(printerName, out hPrinter, defaults) || hPrinter.IsInvalid)
                    throw new InfraException("Failed to open print server while deleting printer: " + Vanara.PInvoke.Kernel32.GetLastError().FormatMessage());

                // Failure to open the printer and failure to delete it both throw here, and the
                // catch below turns either into the same error code.
                if (!Vanara.PInvoke.WinSpool.DeletePrinter(hPrinter))
                    throw new InfraException($"DeletePrinter returned error: {Vanara.PInvoke.Kernel32.GetLastError().FormatMessage()}");

                ServerLog.Debug("Printer {0} has been deleted", printerName);
                return Result.Ok();
            }
            catch (Exception e)
            {
                ServerLog.Error(e, "Failed to delete printer");
            }
            finally
            {
                hPrinter?.Dispose();
            }

            return Result.Fail(new Error("").WithMetadata("ErrorCode", ErrorCodes.DeleteLocalQueueFail));
        }
    }
}
