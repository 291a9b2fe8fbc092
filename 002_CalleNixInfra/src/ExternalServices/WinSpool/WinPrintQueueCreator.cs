/*
 * Creates a local Windows print queue with a given name and driver, attached to a default local
 * port. The call first checks that no local printer already has the name, then makes sure the port
 * exists through the local port monitor's XcvData "AddPort" command, and finally calls AddPrinter
 * with the winprint processor. A static semaphore lets only one creation run at a time across all
 * instances. Failures come back as FluentResults errors carrying an ErrorCode metadata value
 * rather than as exceptions.
 */
using FluentResults;
using CalleNix.Domain.Commons;
using CalleNix.Domain.Commons.Exceptions;
using CalleNix.Domain.Defaults;
using CalleNix.Domain.Features.Loggers;
using System.Runtime.InteropServices;
using Vanara.Extensions;
using Vanara.PInvoke;
using static Vanara.PInvoke.WinSpool;
using Result = FluentResults.Result;

namespace CalleNix.Infra.ExternalServices.WinSpool
{
    public class WinPrintQueueCreator : IPrintQueueCreator
    {
        /// <summary>
        /// XcvData is declared here as a direct winspool.drv import and is used only to send the
        /// AddPort command to the local port monitor.
        /// </summary>
        [DllImport("winspool.drv", EntryPoint = "XcvDataW", SetLastError = true)]
        private static extern bool XcvData(SafeHPRINTER hXcv,
            [MarshalAs(UnmanagedType.LPWStr)] string pszDataName,
            nint pInputData,
            uint cbInputData,
            nint pOutputData,
            uint cbOutputData,
            out uint pcbOutputNeeded,
            out uint pwdStatus);

        /// <summary>
        /// A static semaphore with a count of one serializes every queue creation in the process,
        /// so that the check for an existing name and AddPrinter cannot interleave between two
        /// callers.
        /// </summary>
        private static readonly SemaphoreSlim Semaphore = new SemaphoreSlim(1, 1);
        
        public Result CreateOrUpdateMappedQueue(string printerName, string driverName, CancellationToken cToken)
        {
            ServerLog.Debug("Creating a new printer with Name: \"{0}\" | DriverName: \"{1}\"", printerName, driverName);

            SafeHPRINTER? hPrintServer = null;
            SafeHPRINTER? hPrinter = null;
            // Wait sits before the try, so a cancelled wait throws without reaching the finally
            // and never releases a slot it did not take.
            Semaphore.Wait(cToken);
            try
            {
                var printers = EnumPrinters<PRINTER_INFO_2>(PRINTER_ENUM.PRINTER_ENUM_LOCAL, null);
                // PRINTER_INFO_2 is a struct, so Find returns a default value with a null name
                // when nothing matches; the name test below is what detects an existing queue.
                var myPrinter = printers.ToList().Find(p => p.pPrinterName == printerName);

                if (!string.IsNullOrWhiteSpace(myPrinter.pPrinterName))
                    return Result.Fail(new Error("").WithMetadata("ErrorCode", ErrorCodes.PrintQueueNameAlreadyInUse).WithMetadata("ErrorMessage", myPrinter.pPrinterName));

                // The port has to exist before AddPrinter refers to it by name.
                AddLocalPort(ServiceDefaults.NulPort);

                var printServerDefaults = new PRINTER_DEFAULTS { DesiredAccess = (ACCESS_MASK)(uint)(AccessRights.SERVER_ACCESS_ADMINISTER | AccessRights.SERVER_ACCESS_ENUMERATE), pDatatype = null, pDevMode = null };
                if (!OpenPrinter(null, out hPrintServer, printServerDefaults) || hPrintServer.IsInvalid)
                    throw new InfraException("Failed to open print server while creating printer: " + Vanara.PInvoke.Kernel32.GetLastError().FormatMessage());

                var printerInformation = new PRINTER_INFO_2 { pPrinterName = printerName, pPortName = ServiceDefaults.NulPort, pDriverName = driverName, pPrintProcessor = @"winprint" };
                hPrinter = AddPrinter(null, 2, ref printerInformation);

                // A failed AddPrinter gives a null handle, which compares equal to IntPtr.Zero
                // here.
                if (hPrinter == IntPtr.Zero)
                    throw new InfraException("Error on AddPrinter: " + Vanara.PInvoke.Kernel32.GetLastError().FormatMessage());

                return Result.Ok();
            }
            catch (Exception e)
            {
                // Every exception, including those from AddLocalPort, is logged and turned into
                // the UnableToCreatePrintQueue failure below.
                ServerLog.Error(e, "Failed to add printer");
            }
            finally
            {
                Semaphore.Release();
                hPrinter?.Dispose();
                hPrintServer?.Dispose();
            }

            return Result.Fail(new Error("").WithMetadata("ErrorCode", ErrorCodes.UnableToCreatePrintQueue));
        }

        /// <summary>
        /// Adds a port through the Local Port monitor and treats an already existing port as
        /// success, so the call can be repeated safely.
        /// </summary>
        private static void AddLocalPort(string portName)
        {
            var nameBytes = portName.GetBytes(true);
            nint portNameMem = 0;
            SafeHPRINTER? hLocalhost = null;

            try
            {
                // XcvData takes a raw pointer and a byte count, so the name bytes are copied into
                // unmanaged memory, which is freed in finally.
                portNameMem = Marshal.AllocHGlobal(nameBytes.Length);
                Marshal.Copy(nameBytes, 0, portNameMem, nameBytes.Length);

                var localHostDefaults = new PRINTER_DEFAULTS { DesiredAccess = (ACCESS_MASK)(uint)(AccessRights.SERVER_ACCESS_ADMINISTER | AccessRights.SERVER_ACCESS_ENUMERATE), pDatatype = null, pDevMode = null };
                // The ",XcvMonitor Local Port" name opens the local port monitor's Xcv interface
                // rather than a printer.
                if (!OpenPrinter(",XcvMonitor Local Port", out hLocalhost, localHostDefaults) || hLocalhost.IsInvalid)
                    throw new InfraException("Failed to open print server while creating printer: " + Vanara.PInvoke.Kernel32.GetLastError().FormatMessage());

                if (!XcvData(hLocalhost, "AddPort", portNameMem, (uint)nameBytes.Length, IntPtr.Zero, 0, out uint _, out uint xcvResult))
                    throw new InfraException("Error on XcvData: " + Vanara.PInvoke.Kernel32.GetLastError().FormatMessage());

                // A true return from XcvData only means the call went through; the monitor's own
                // status comes back in xcvResult.
                if ((Win32Error)xcvResult != (uint)Win32Error.ERROR_SUCCESS && (Win32Error)xcvResult != (uint)Win32Error.ERROR_ALREADY_EXISTS)
                    throw new InfraException("Error on XcvData - XcvResult: " + ((Win32Error)xcvResult).FormatMessage());
            }
            finally
            {
                hLocalhost?.Dispose();
                if (portNameMem != IntPtr.Zero)
                    Marshal.FreeHGlobal(portNameMem);
            }
        }
    }
}
