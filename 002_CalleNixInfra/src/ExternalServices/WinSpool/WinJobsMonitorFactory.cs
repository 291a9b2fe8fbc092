/*
 * Builds job monitors for printers. For each printer it opens a handle, builds unmanaged
 * notification options that ask for the job status field, and registers for add-job change
 * notifications. The handle, change handle and option buffers are stored in an
 * UnmanagedNotificationInfo, which the monitor receives with a clone of the printer info and the
 * shared notification processor. If a step fails, the partly built info is disposed and the
 * exception rethrown.
 */
using CalleNix.Domain.Commons.Exceptions;
using CalleNix.Domain.Features.PrinterMonitoring.WinSpool;
using CalleNix.Domain.Models;
using System;
using System.Runtime.InteropServices;
using Vanara.PInvoke;
using static Vanara.PInvoke.WinSpool;

namespace CalleNix.Infra.ExternalServices.WinSpool
{

    public class WinJobsMonitorFactory : IWinJobsMonitorFactory
    {
        private readonly IWinJobNotificationProcessor notificationProcessor;

        public WinJobsMonitorFactory(IWinJobNotificationProcessor notificationProcessor)
        {
            this.notificationProcessor = notificationProcessor;
        }


        public IWinJobsMonitor Create(PrinterInfo printerInfo)
        {
            // The monitor gets the object returned by Clone, not the caller's PrinterInfo
            // instance.
            return new WinJobsMonitor(StartNotificationMonitor(printerInfo.PrinterName), (PrinterInfo)printerInfo.Clone(), notificationProcessor);
        }

        private UnmanagedNotificationInfo StartNotificationMonitor(string printerName)
        {
            UnmanagedNotificationInfo notificationInfo = new UnmanagedNotificationInfo();

            try
            {
                PRINTER_DEFAULTS printerDefaults = new PRINTER_DEFAULTS
                {
                    DesiredAccess = ACCESS_MASK.PRINTER_ACCESS_USE | ACCESS_MASK.PRINTER_ACCESS_ADMINISTER,
                    pDatatype = null,
                    pDevMode = null
                };
                // A false return, null handle or invalid handle all throw, so Create either throws
                // or returns a monitor built on an open printer handle.
                if (!OpenPrinter(printerName, out SafeHPRINTER hPrinter, printerDefaults) || hPrinter == null || hPrinter.IsInvalid)
                    throw new WinSpoolMonitorException($"Failed to start print jobs monitor for \"{printerName}\". Failed to open printer. Error code: {Kernel32.GetLastError()} ");

                // The options buffer has to exist before FindFirstPrinterChangeNotification, which
                // receives PNotifyOptions.
                CreateUnmanagedStructures(notificationInfo);

                notificationInfo.HPrinter = hPrinter;
                // The filter limits the change handle to jobs being added; a null result throws.
                notificationInfo.HChanges = FindFirstPrinterChangeNotification(hPrinter, PRINTER_CHANGE.PRINTER_CHANGE_ADD_JOB, 0, notificationInfo.PNotifyOptions);
                if (notificationInfo.HChanges.IsNull)
                    throw new WinSpoolMonitorException($"Error while starting to monitor printer changes of \"{printerName}\" . Error code: {Kernel32.GetLastError()}");

                return notificationInfo;
            }
            catch (Exception)
            {
                // The partly filled info is disposed, and then the original exception propagates.
                notificationInfo.Dispose(true);
                throw;
            }




        }

        private void CreateUnmanagedStructures(UnmanagedNotificationInfo printerNotification)
        {
            // pFields is an array of 16-bit field codes; these two bytes form one code, the status
            // field, low byte first, matching Count = 1 below.
            byte[] jobs = { (byte)PRINTER_NOTIFY.JOB_NOTIFY_FIELD_STATUS, 0 };

            IntPtr pJobs =
                Marshal.AllocHGlobal(jobs.Length);

            Marshal.Copy(jobs, 0, pJobs, jobs.Length);

            // A single options type covers job notifications with that one field.
            PRINTER_NOTIFY_OPTIONS_TYPE NOTIFY_OPTIONS_TYPE = new PRINTER_NOTIFY_OPTIONS_TYPE
            {
                Type = NOTIFY_TYPE.JOB_NOTIFY_TYPE,
                Reserved0 = 0,
                Reserved1 = 0,
                Reserved2 = 0,
                pFields = pJobs,
                Count = 1
            };

            IntPtr pNOTIFY_OPTIONS_TYPE =
                Marshal.AllocHGlobal(Marshal.SizeOf(NOTIFY_OPTIONS_TYPE));

            // fDeleteOld is false because the block is newly allocated and holds no earlier
            // structure.
            Marshal.StructureToPtr(NOTIFY_OPTIONS_TYPE, pNOTIFY_OPTIONS_TYPE, false);

            PRINTER_NOTIFY_OPTIONS pOptions = new PRINTER_NOTIFY_OPTIONS
            {
                Version = 2,
                Flags = default,
                Count = 1,
                pTypes = pNOTIFY_OPTIONS_TYPE
            };

            IntPtr pPrinterNotifyOptions = Marshal.AllocHGlobal(Marshal.SizeOf(pOptions));
            Marshal.StructureToPtr(pOptions, pPrinterNotifyOptions, false);
            // The three buffers are stored on the notification info so they outlive this method:
            // PNotifyOptions points to the options, whose pTypes points to the type entry, whose
            // pFields points to the field codes.
            printerNotification.PFields = pJobs;
            printerNotification.PNotifyOptions = pPrinterNotifyOptions;
            printerNotification.PNotifyTypes = pNOTIFY_OPTIONS_TYPE;
        }
    }


}
