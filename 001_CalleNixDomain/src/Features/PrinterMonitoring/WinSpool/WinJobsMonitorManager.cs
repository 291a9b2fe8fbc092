/*
 * Keeps one job monitor per Windows printer that should be accounted, kept in line with the
 * printers cache. MonitorPrintJobs, under mutex, configures every cached printer. It then stops
 * and disposes monitors for printers that vanished or no longer need accounting, and creates and
 * starts monitors through the factory for newly eligible printers. StopMonitoringJobs stops and
 * disposes every monitor.
 */
using Microsoft.Extensions.Options;
using CalleNix.Domain.Commons;
using CalleNix.Domain.Models;
using CalleNix.Domain.Models.Settings;
using Serilog;
using System;
using System.Collections.Generic;
using System.Linq;

namespace CalleNix.Domain.Features.PrinterMonitoring.WinSpool;

public class WinJobsMonitorManager: IWinJobsMonitorManager
{ 
    private readonly IPrintersCache printersCache;
    private readonly IWinJobsMonitorFactory winJobsMonitorFactory;
    private readonly IOptionsMonitor<AgentSettings> agentSettings;
    private readonly IWinPrinterManager winPrinterManager;

    private readonly Dictionary<string, IWinJobsMonitor> monitoredPrinters = [];
    private readonly object mutex = new();

    public WinJobsMonitorManager(
        IPrintersCache printersCache,
        IWinJobsMonitorFactory winJobsMonitorFactory,
        IOptionsMonitor<AgentSettings> agentSettings,
        IWinPrinterManager winPrinterManager
        )
    {
        this.printersCache = printersCache;
        this.winJobsMonitorFactory = winJobsMonitorFactory;
        this.agentSettings = agentSettings;
        this.winPrinterManager = winPrinterManager;
    }

    public void MonitorPrintJobs()
    {
        lock (mutex)
        {
            Dictionary<string, PrinterInfo> updatedPrinterList = printersCache.GetCacheCopy();

            foreach (KeyValuePair<string, PrinterInfo> printer in updatedPrinterList)
            {
                // ConfigurePrinter runs for every cached printer, monitored or not, before the
                // monitor set is adjusted.
                winPrinterManager.ConfigurePrinter(printer.Value);
            }

            // Remove printers that are no longer present in the printer list or that no longer need monitoring
            IEnumerable<KeyValuePair<string, IWinJobsMonitor>> printersToRemove = monitoredPrinters.Where(m =>
            {
                // A monitored printer missing from the cache copy is always removed.
                if (!updatedPrinterList.TryGetValue(m.Key, out PrinterInfo printerInfo)) return true;

                // This parses as EnableAccounting ?? (DisableAccounting == false). A per-printer
                // true or false wins, and null falls back to the global setting, so null with
                // DisableAccounting false means the printer is monitored.
                return !(printerInfo.EnableAccounting ?? agentSettings.CurrentValue.DisableAccounting == false);
            });

            //Add the printers to monitor that maybe are not monitored already
            IEnumerable<KeyValuePair<string, PrinterInfo>> printersToAdd = updatedPrinterList.Where(p =>
                (p.Value.EnableAccounting ?? agentSettings.CurrentValue.DisableAccounting == false) && !monitoredPrinters.ContainsKey(p.Key));

            foreach (KeyValuePair<string, IWinJobsMonitor> printerToRemove in printersToRemove)
            {
                printerToRemove.Value?.StopMonitor();
                printerToRemove.Value?.Dispose();
                monitoredPrinters.Remove(printerToRemove.Key);
            }

            // printersToAdd is evaluated lazily when this loop runs, so it reflects
            // monitoredPrinters after the removals above.
            foreach (KeyValuePair<string, PrinterInfo> printerToAdd in printersToAdd)
            {
                try
                {
                    IWinJobsMonitor newPrinterMonitor = winJobsMonitorFactory.Create(printerToAdd.Value);
                    // Stored before StartMonitor so that a start failure can find the monitor here
                    // and dispose it in the catch.
                    monitoredPrinters[printerToAdd.Key] = newPrinterMonitor;
                    newPrinterMonitor.StartMonitor();
                }
                catch (Exception ex)
                {
                    Log.Error("Error monitoring printer {0}: {1}", printerToAdd.Value.PrinterName, ex.Message);
                    // A printer whose monitor failed stays unmonitored until the next call, which
                    // tries it again.
                    if (monitoredPrinters.Remove(printerToAdd.Key, out IWinJobsMonitor failedMonitor))
                    {
                        failedMonitor?.Dispose();
                    }
                }
            }
        }
    }

    public void StopMonitoringJobs()
    {
        foreach (KeyValuePair<string, IWinJobsMonitor> printer in monitoredPrinters)
        {
            printer.Value?.StopMonitor();
            printer.Value?.Dispose();
            monitoredPrinters.Remove(printer.Key);
        }
    }
}
