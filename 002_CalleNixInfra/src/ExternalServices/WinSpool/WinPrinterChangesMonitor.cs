using System.Collections.Concurrent;
using System.Runtime.InteropServices;
using Microsoft.Extensions.Options;
using CalleNix.Domain.Commons.Exceptions;
using CalleNix.Domain.Features.PrinterMonitoring;
using CalleNix.Domain.Features.PrinterMonitoring.Sync;
using CalleNix.Domain.Features.PrinterMonitoring.WinSpool;
using CalleNix.Domain.Models;
using CalleNix.Domain.Models.Settings;
using CalleNix.Infra.ExternalServices.WinSpool.Monitors;
using CalleNix.Infra.ExternalServices.WinSpool.PrintProcessors;
using Serilog;
using Vanara.PInvoke;
using static Vanara.PInvoke.WinSpool;

namespace CalleNix.Infra.ExternalServices.WinSpool;

/// <summary>
/// Watches the local print server for printer changes and new jobs on one kind of queue: Usb
/// answers for queues on a USB port, Network for every other queue, so the service runs one of
/// each. DoMonitor blocks until the token is cancelled or the spooler fails.
/// </summary>
public class WinPrinterChangesMonitor : IPrinterChangesMonitor
{
    private const string UsbPortPrefix = "USB";
    private const int RetryMilliseconds = 30000;
    private const int FailureCheckMilliseconds = 1000;

    private readonly IWinJobNotificationProcessor winJobNotificationProcessor;
    private readonly IWinSpoolFailureMonitor failureMonitor;
    private readonly IPrinterLister printerLister;
    private readonly IPartialPrinterSync partialPrinterSync;
    private readonly IRemovedPrintersSync removedPrintersSync;
    private readonly IWinPrintProcessorInstaller winPrintProcessorInstaller;
    private readonly PrinterMonitorTypes monitorType;

    /// <summary>
    /// Checksum of each watched queue by name, as of the last listing. Only the monitor's own
    /// thread reads and writes it.
    /// </summary>
    private Dictionary<string, string> watchedPrinters = new(StringComparer.OrdinalIgnoreCase);

    /// <summary>
    /// agentSettings is not read here: the job rules further on read the settings themselves.
    /// </summary>
    public WinPrinterChangesMonitor(IWinJobNotificationProcessor winJobNotificationProcessor,
                                    IWinSpoolFailureMonitor failureMonitor,
                                    IPrinterLister printerLister,
                                    IPartialPrinterSync partialPrinterSync,
                                    IRemovedPrintersSync removedPrintersSync,
                                    IWinPrintProcessorInstaller winPrintProcessorInstaller,
                                    IOptionsMonitor<AgentSettings> agentSettings,
                                    PrinterMonitorTypes monitorType)
    {
        this.winJobNotificationProcessor = winJobNotificationProcessor;
        this.failureMonitor = failureMonitor;
        this.printerLister = printerLister;
        this.partialPrinterSync = partialPrinterSync;
        this.removedPrintersSync = removedPrintersSync;
        this.winPrintProcessorInstaller = winPrintProcessorInstaller;
        this.monitorType = monitorType;
    }

    public Task StartMonitoring(CancellationToken cToken)
    {
        return Task.Run(() => DoMonitor(cToken), cToken);
    }

    /// <summary>
    /// A monitor that fails is started again every 30 seconds, until the token is cancelled or the
    /// spooler fails; the service then starts new monitors once the spooler is back.
    /// </summary>
    public void DoMonitor(CancellationToken cToken)
    {
        using Kernel32.SafeEventHandle cancelEvent = Kernel32.CreateEvent(null, true, false);
        using CancellationTokenRegistration registration = cToken.Register(() => Kernel32.SetEvent(cancelEvent));

        while (!cToken.IsCancellationRequested)
        {
            try
            {
                Log.Debug("Starting {0} printer changes monitor", monitorType);
                MonitorLoop(cancelEvent, cToken);
                return;
            }
            catch (Exception e)
            {
                Log.Error(e, "Error monitoring {0} printer changes", monitorType);
            }

            if (cToken.WaitHandle.WaitOne(RetryMilliseconds) || failureMonitor.IsFailed()) return;
        }
    }

    private void MonitorLoop(Kernel32.SafeEventHandle cancelEvent, CancellationToken cToken)
    {
        using UnmanagedNotificationInfo notificationInfo = StartNotification();
        watchedPrinters = ListPrinters(cToken).Where(IsWatched).ToDictionary(p => p.Name, p => p.CheckSum, StringComparer.OrdinalIgnoreCase);

        // Order matters: the wait reports the lowest signalled index, so cancellation (0) wins over
        // a spooler failure (1), which wins over a change (2).
        var syncHandles = new List<ISyncHandle>(3)
        {
            cancelEvent,
            failureMonitor.GetNotificationHandle(),
            notificationInfo.HChanges
        };

        PRINTER_CHANGE change = default;
        SafePRINTER_NOTIFY_INFO notifyInfo = default;

        while (true)
        {
            var waitStatus = Kernel32.WaitForMultipleObjects(syncHandles, false, uint.MaxValue);
            if (waitStatus == Kernel32.WAIT_STATUS.WAIT_OBJECT_0)
            {
                Log.Debug("Cancellation requested for the {0} printer changes monitor", monitorType);
                return;
            }

            if (waitStatus == Kernel32.WAIT_STATUS.WAIT_OBJECT_0 + 1)
            {
                // The failure event stays set until the service's next WaitUntilFailure resets it,
                // so a signal left from an earlier failure is confirmed first.
                if (failureMonitor.IsFailed())
                {
                    Log.Debug("Stopping the {0} printer changes monitor: the spooler failed", monitorType);
                    return;
                }
                Thread.Sleep(FailureCheckMilliseconds);
                continue;
            }

            if (waitStatus != Kernel32.WAIT_STATUS.WAIT_OBJECT_0 + 2)
                throw new WinSpoolMonitorException($"Failed waiting for {monitorType} printer changes. Error code: {Kernel32.GetLastError()}");

            // This also resets the change handle for the next wait.
            if (!FindNextPrinterChangeNotification(notificationInfo.HChanges, ref change, notificationInfo.PNotifyOptions, ref notifyInfo))
                throw new WinSpoolMonitorException($"Failed to read {monitorType} printer changes. Error code: {Kernel32.GetLastError()}");

            try
            {
                // Printers first, so a job on a queue added in the same notification is known.
                if ((change & PRINTER_CHANGE.PRINTER_CHANGE_PRINTER) != 0)
                    OnPrintersChanged(cToken);

                if (change.HasFlag(PRINTER_CHANGE.PRINTER_CHANGE_ADD_JOB) && notifyInfo is not null && !notifyInfo.IsNull)
                    OnJobsAdded(notificationInfo.HPrinter, notifyInfo, cToken);
            }
            catch (Exception e)
            {
                Log.Error(e, "Error handling {0} printer changes", monitorType);
            }
            finally
            {
                notifyInfo?.Close();
            }
        }
    }

    /// <summary>
    /// Syncs the watched queues that are new or whose checksum changed. A queue counts as removed
    /// only when it is gone from the spooler, not when it moved to the other kind of port, where
    /// the other monitor picks it up.
    /// </summary>
    private void OnPrintersChanged(CancellationToken cToken)
    {
        List<EnumeratedPrinter> printers = ListPrinters(cToken);
        List<EnumeratedPrinter> watched = printers.Where(IsWatched).ToList();

        List<EnumeratedPrinter> changed = watched
            .Where(p => !watchedPrinters.TryGetValue(p.Name, out var checkSum) || checkSum != p.CheckSum)
            .ToList();
        List<string> removed = watchedPrinters.Keys
            .Except(printers.Select(p => p.Name), StringComparer.OrdinalIgnoreCase)
            .ToList();

        watchedPrinters = watched.ToDictionary(p => p.Name, p => p.CheckSum, StringComparer.OrdinalIgnoreCase);

        if (changed.Count > 0)
        {
            Log.Debug("{0} printers added or changed: {1}", monitorType, string.Join(", ", changed.Select(p => p.Name)));
            partialPrinterSync.PartialSync(changed, cToken).GetAwaiter().GetResult();
            winPrintProcessorInstaller.InstallOnAllPrinters(cToken).GetAwaiter().GetResult();
        }

        if (removed.Count > 0)
        {
            Log.Debug("{0} printers removed: {1}", monitorType, string.Join(", ", removed));
            removedPrintersSync.RemovePrinter(removed, cToken).GetAwaiter().GetResult();
        }
    }

    /// <summary>
    /// Each job is handed over on its own task, since processing waits for the spooler to fill the
    /// job in.
    /// </summary>
    private void OnJobsAdded(SafeHPRINTER hServer, PRINTER_NOTIFY_INFO notifyInfo, CancellationToken cToken)
    {
        var jobIds = notifyInfo.aData
            .Where(d => d.Type == NOTIFY_TYPE.JOB_NOTIFY_TYPE)
            .Select(d => d.Id)
            .Distinct();

        foreach (uint jobId in jobIds)
        {
            if (!IsWatchedJob(hServer, jobId)) continue;

            _ = Task.Run(async () =>
            {
                try
                {
                    await winJobNotificationProcessor.ProcessNewJob(WinPrintBackendType.WindowNotify, jobId, cToken);
                }
                catch (OperationCanceledException)
                {
                    // stopping
                }
                catch (Exception e)
                {
                    Log.Error(e, "Error processing new job {0}", jobId);
                }
            }, cToken);
        }
    }

    private bool IsWatchedJob(SafeHPRINTER hServer, uint jobId)
    {
        try
        {
            string printerName = GetJob<JOB_INFO_2>(hServer, jobId).pPrinterName;
            return printerName is not null && watchedPrinters.ContainsKey(printerName);
        }
        catch (Exception e)
        {
            // The job may already be gone.
            Log.Debug("Could not read the printer of job {0}: {1}", jobId, e.Message);
            return false;
        }
    }

    private bool IsWatched(EnumeratedPrinter printer)
    {
        bool onUsbPort = printer.Ports.Any(p => p.Trim().StartsWith(UsbPortPrefix, StringComparison.OrdinalIgnoreCase));
        return onUsbPort == (monitorType == PrinterMonitorTypes.Usb);
    }

    /// <summary>
    /// The lister reports printers from several threads at once.
    /// </summary>
    private List<EnumeratedPrinter> ListPrinters(CancellationToken cToken)
    {
        var printers = new ConcurrentBag<EnumeratedPrinter>();
        printerLister.ListLocalPrinters(printers.Add, cToken).GetAwaiter().GetResult();
        return printers.ToList();
    }

    /// <summary>
    /// On failure everything allocated so far is released and the exception rethrown; on success
    /// the caller owns the handles and memory.
    /// </summary>
    private static UnmanagedNotificationInfo StartNotification()
    {
        var notificationInfo = new UnmanagedNotificationInfo();
        try
        {
            var printerDefaults = new PRINTER_DEFAULTS
            {
                DesiredAccess = ACCESS_MASK.SERVER_ACCESS_ADMINISTER | ACCESS_MASK.SERVER_ACCESS_ENUMERATE,
                pDatatype = null,
                pDevMode = null,
            };

            // A null name opens the local print server, which reports changes of every local queue.
            if (!OpenPrinter((string?)null, out SafeHPRINTER hServer, printerDefaults) || hServer == null || hServer.IsInvalid)
                throw new WinSpoolMonitorException($"Failed to open the local print server. Error code: {Kernel32.GetLastError()}");

            notificationInfo.HPrinter = hServer;
            CreateNotifyOptions(notificationInfo);

            notificationInfo.HChanges = FindFirstPrinterChangeNotification(hServer,
                PRINTER_CHANGE.PRINTER_CHANGE_PRINTER | PRINTER_CHANGE.PRINTER_CHANGE_ADD_JOB, 0, notificationInfo.PNotifyOptions);
            if (notificationInfo.HChanges.IsNull || notificationInfo.HChanges.IsInvalid)
                throw new WinSpoolMonitorException($"Failed to start monitoring printer changes. Error code: {Kernel32.GetLastError()}");

            return notificationInfo;
        }
        catch (Exception)
        {
            notificationInfo.Dispose(true);
            throw;
        }
    }

    /// <summary>
    /// Asks for one job field: each entry then carries the id of the added job, and the job's
    /// printer is read from the job itself.
    /// </summary>
    private static void CreateNotifyOptions(UnmanagedNotificationInfo notificationInfo)
    {
        notificationInfo.PFields = Marshal.AllocHGlobal(sizeof(ushort));
        Marshal.WriteInt16(notificationInfo.PFields, (short)PRINTER_NOTIFY.JOB_NOTIFY_FIELD_STATUS);

        var notifyType = new PRINTER_NOTIFY_OPTIONS_TYPE
        {
            Type = NOTIFY_TYPE.JOB_NOTIFY_TYPE,
            Count = 1,
            pFields = notificationInfo.PFields,
        };
        notificationInfo.PNotifyTypes = Marshal.AllocHGlobal(Marshal.SizeOf(notifyType));
        Marshal.StructureToPtr(notifyType, notificationInfo.PNotifyTypes, false);

        var notifyOptions = new PRINTER_NOTIFY_OPTIONS
        {
            Version = 2,
            Count = 1,
            pTypes = notificationInfo.PNotifyTypes,
        };
        notificationInfo.PNotifyOptions = Marshal.AllocHGlobal(Marshal.SizeOf(notifyOptions));
        Marshal.StructureToPtr(notifyOptions, notificationInfo.PNotifyOptions, false);
    }
}
