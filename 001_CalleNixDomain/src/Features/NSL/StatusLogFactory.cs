/*
 * Builds the status log that is written as an NSL file: one root object stamped with the current
 * time, the version from the about settings and a list of printer devices, then the computer
 * metadata. Only USB printers that report at least one counter or supply and have a manufacturer,
 * model and serial number become devices. Each device's counters are converted first, and that
 * converted list is then passed to the supply reading factory. The result goes back to the caller
 * unvalidated, so any checks happen later.
 */
using FluentValidation.Results;
using Microsoft.Extensions.Options;
using CalleNix.Domain.Commons.Computer;
using CalleNix.Domain.Models;
using CalleNix.Domain.Models.Settings;
using Serilog;
using System;
using System.Collections.Generic;

namespace CalleNix.Domain.Features.NSL;

public class StatusLogFactory : IStatusLogFactory
{
    private readonly IOptions<AboutSettings> aboutSettings;
    private readonly IComputerMetaDataFactory computerMetaDataFactory;
    private readonly IStrongNameCreator strongNameCreator;
    private readonly ISupplyReadingFactory supplyReadingFactory;

    public StatusLogFactory(IOptions<AboutSettings> aboutSettings,
       IComputerMetaDataFactory computerMetaDataFactory,
       IStrongNameCreator strongNameCreator,
       ISupplyReadingFactory supplyReadingFactory)
    {
        this.aboutSettings = aboutSettings;
        this.computerMetaDataFactory = computerMetaDataFactory;
        this.strongNameCreator = strongNameCreator;
        this.supplyReadingFactory = supplyReadingFactory;
    }

    /// <summary>
    /// Fills the devices list before the metadata. FillMetadataInfo needs the root to exist already
    /// because it assigns into statusLog.StatusLog. An empty dictionary gives a root with an empty
    /// device list, not null.
    /// </summary>
    public StatusLogRoot Create(Dictionary<string, PrinterInfo> printers)
    {
        var statusLog = new StatusLogRoot()
        {
            StatusLog = new StatusLog()
            {
                CreatedDate = DateTime.Now,
                EnterpriseKey = "",
                IsInventory = 1,
                PrintersDevicesList = GetDevices(printers),
                ProductName = "TORRELIO Print Agent",
                ProductVersion = aboutSettings.Value.Version,
            }
        };

        FillMetadataInfo(statusLog);
        return statusLog;
    }

    /// <summary>
    /// Filters and maps printers in dictionary value order, and the keys are ignored. A printer
    /// that fails a check is skipped with a warning, and the loop moves on to the next one, so one
    /// bad printer never removes the others.
    /// </summary>
    private List<StatusLogPrinterDevice> GetDevices(Dictionary<string, PrinterInfo> printers)
    {
        List<StatusLogPrinterDevice> devices = new();
        foreach (var printer in printers.Values)
        {
            if (!printer.IsUsb)
            {
                continue;
            }

            // Either collection alone is enough to pass here. A printer with supplies but no
            // counters still becomes a device, but the supply reading factory then returns null
            // for it, so its readings list stays empty.
            if (printer.Counters.Count == 0 && printer.Supplies.Count == 0)
            {
                Log.Warning("Printer {0} will not be added to the NSL because it has 0 supplies and 0 counters", printer.PrinterName);
                continue;
            }

            if (string.IsNullOrWhiteSpace(printer.Model) || string.IsNullOrWhiteSpace(printer.Manufacturer) || string.IsNullOrWhiteSpace(printer.SerialNumber))
            {
                Log.Warning("Printer {0} will not be added to the NSL because the manufacturer/model/serial is empty", printer.PrinterName);
                continue;
            }

            // Boolean capabilities are sent as 0 or 1 through Convert.ToInt32. Only the first port
            // is used, and a printer whose Ports list is empty throws here, which escapes Create
            // for the whole call.
            var device = new StatusLogPrinterDevice()
            {
                Manufacturer = printer.Manufacturer,
                ModelName = printer.Model,
                SerialNumber = printer.SerialNumber,
                IsColor = Convert.ToInt32(printer.IsColor),
                IsCopier = Convert.ToInt32(printer.IsCopier),
                IsDuplex = Convert.ToInt32(printer.IsDuplex),
                IsFax = Convert.ToInt32(printer.IsFax),
                IsScan = Convert.ToInt32(printer.IsScan),
                IsLargeMedia = Convert.ToInt32(printer.IsLargeMedia),
                FirmwareVersion = printer.Firmware,
                PrinterType = "Local",
                PrinterName = printer.PrinterName,
                Location = "",
                Tag = "",
                AddressMac = "",
                DateTimeRead = printer.LastUsbSync,
                AddressPort = printer.Ports[0],
                AddressName = Environment.MachineName,
                LastRead = DateTime.Now,
            };

            // Counters must be added before readings because GetSupplies receives
            // device.CountersList, the already parsed integer counters, and not the raw strings on
            // the printer.
            device.CountersList.AddRange(GetCounters(printer));
            device.ReadingsList.AddRange(GetSupplies(device.CountersList, printer));

            devices.Add(device);
        }

        return devices;
    }

    private void FillMetadataInfo(StatusLogRoot statusLog)
    {
        // The metadata factory and the strong name creator are called again on every Create, so
        // the values reflect the machine at the time the log is built.
        var computerMetaData = computerMetaDataFactory.Create();
        statusLog.StatusLog.ComputerMetadata = new ComputerMetaDataLog()
        {
            ComputerName = computerMetaData.MachineName,
            NetworkAddresses = computerMetaData.NetworkAddresses,
            OperationalSystem = computerMetaData.OSVersionName,
            StrongName = strongNameCreator.Create(),
        };
    }

    /// <summary>
    /// Each raw counter string is parsed on its own, and any that is not a plain integer becomes 0
    /// instead of failing the printer. For example, "12,345", an empty string, or a value above
    /// int.MaxValue each give 0 because int.TryParse rejects them.
    /// </summary>
    private static List<StatusLogCounter> GetCounters(PrinterInfo printerInfo)
    {
        var counterList = new List<StatusLogCounter>();

        foreach (var counter in printerInfo.Counters)
        {
            if (!int.TryParse(counter.Number, out var counterNumber))
            {
                counterNumber = 0;
            }

            if (!int.TryParse(counter.NumberBlack, out var counterNumberBlack))
            {
                counterNumberBlack = 0;
            }

            if (!int.TryParse(counter.NumberColor, out var counterNumberColor))
            {
                counterNumberColor = 0;
            }

            var statusLogCounter = new StatusLogCounter()
            {
                CounterNumber = counterNumber,
                CounterNumberBlack = counterNumberBlack,
                CounterNumberColor = counterNumberColor,
                CounterType = counter.Type,
                DateTimeRead = DateTime.Now,
            };

            counterList.Add(statusLogCounter);
        }

        return counterList;
    }

    /// <summary>
    /// Wraps the single reading from the factory in a list, so a device has at most one reading.
    /// When the factory returns null, for example because there are no counters, the device still
    /// gets added with an empty readings list.
    /// </summary>
    private List<StatusLogSupplyReading> GetSupplies(List<StatusLogCounter> countersList, PrinterInfo printerInfo)
    {
        var supplyReadings = new List<StatusLogSupplyReading>();

        var supplyReading = supplyReadingFactory.Create(printerInfo, countersList);
        if (supplyReading != null)
        {
            supplyReadings.Add(supplyReading);
        }

        return supplyReadings;
    }
}
