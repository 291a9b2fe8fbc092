/*
 * Builds the status-log object tree from a list of USB printer readings. Create fills the header
 * and the device list, then attaches computer metadata from the metadata factory and a name from
 * the strong-name creator. For each printer, GetDevices copies its identity and capability fields
 * and turns its raw counter strings into numeric counters. It then passes those counters, together
 * with the printer, to the supply-reading factory, so counters must be built before supplies. All
 * timestamps come from the local clock at build time.
 */
using System;
using System.Collections.Generic;
using Microsoft.Extensions.Options;
using CalleNix.Domain.Commons.Computer;
using CalleNix.Domain.Defaults;
using CalleNix.Domain.Models;
using CalleNix.Domain.Models.Settings;
using Serilog;

namespace CalleNix.Domain.Features.NSL
{
    public class StatusLogFactory : IStatusLogFactory
    {
        private readonly IOptions<AboutSettings> aboutSettings;
        private readonly IComputerMetaDataFactory computerMetaDataFactory;
        private readonly IStrongNameCreator strongNameCreator;
        private readonly ISupplyReadingFactory supplyReadingFactory;

        public StatusLogFactory(IOptions<AboutSettings> aboutSettings, IComputerMetaDataFactory computerMetaDataFactory, IStrongNameCreator strongNameCreator, ISupplyReadingFactory supplyReadingFactory)
        {
            this.aboutSettings = aboutSettings;
            this.computerMetaDataFactory = computerMetaDataFactory;
            this.strongNameCreator = strongNameCreator;
            this.supplyReadingFactory = supplyReadingFactory;
        }

        /// <summary>
        /// Returns a new root on every call. An empty printer list gives a status log with an empty
        /// device list, not null. CreatedDate uses local time, and the writer later puts it into
        /// the file name.
        /// </summary>
        public StatusLogRoot Create(List<UsbPrinterData> printers)
        {
            var statusLog = new StatusLogRoot
            {
                StatusLog = new StatusLog
                {
                    CreatedDate = DateTime.Now,
                    EnterpriseKey = "",
                    IsInventory = 1,
                    PrintersDevicesList = GetDevices(printers),
                    ProductName = ServiceDefaults.ProductName,
                    ProductVersion = aboutSettings.Value.Version
                }
            };

            // Metadata is filled only after the root exists, because FillMetadataInfo writes into
            // statusLog.StatusLog.
            FillMetadataInfo(statusLog);
            return statusLog;
        }

        private List<StatusLogPrinterDevice> GetDevices(List<UsbPrinterData> printers)
        {
            List<StatusLogPrinterDevice> devices = new List<StatusLogPrinterDevice>();
            foreach (UsbPrinterData pInfo in printers)
            {
                // A printer is skipped, with a warning naming its queue, when its model,
                // manufacturer or serial number is null, empty or whitespace; the other printers
                // are still processed.
                if (string.IsNullOrWhiteSpace(pInfo.Model) || string.IsNullOrWhiteSpace(pInfo.Manufacturer) || string.IsNullOrWhiteSpace(pInfo.SerialNumber))
                {
                    Log.Warning("Printer {0} will not be added to the NSL because the manufacturer/model/serial is empty", pInfo.QueueName);
                    continue;
                }

                var device = new StatusLogPrinterDevice
                {
                    Manufacturer = pInfo.Manufacturer,
                    ModelName = pInfo.Model,
                    SerialNumber = pInfo.SerialNumber,
                    IsColor = Convert.ToInt32(pInfo.IsColor),
                    IsCopier = Convert.ToInt32(pInfo.IsCopier),
                    IsDuplex = Convert.ToInt32(pInfo.IsDuplex),
                    IsFax = Convert.ToInt32(pInfo.IsFax),
                    IsScan = Convert.ToInt32(pInfo.IsScan),
                    IsLargeMedia = Convert.ToInt32(pInfo.IsLargeMedia),
                    FirmwareVersion = pInfo.Firmware,
                    PrinterType = "Local",
                    PrinterName = pInfo.QueueName,
                    Location = "",
                    Tag = "",
                    AddressMac = "",
                    DateTimeRead = DateTime.Now,
                    AddressPort = pInfo.PortName,
                    AddressName = Environment.MachineName,
                    LastRead = DateTime.Now
                };

                // Counters are added first because GetSupplies reads device.CountersList to derive
                // the production counter for the supply reading.
                device.CountersList.AddRange(GetCounters(pInfo));
                device.ReadingsList.AddRange(GetSupplies(device.CountersList, pInfo));
                devices.Add(device);
            }

            return devices;
        }

        private void FillMetadataInfo(StatusLogRoot statusLog)
        {
            ComputerMetaData computerMetaData = computerMetaDataFactory.Create();

            statusLog.StatusLog.ComputerMetadata = new ComputerMetaDataLog
            {
                ComputerName = computerMetaData.MachineName,
                NetworkAddresses = computerMetaData.NetworkAddresses,
                OperationalSystem = computerMetaData.OSVersionName,
                StrongName = strongNameCreator.Create(),
            };
        }

        /// <summary>
        /// Any counter string that int.TryParse rejects (null, empty, non-numeric or beyond the int
        /// range) becomes 0. For example, "abc" or "3000000000" is recorded as 0 and the build does
        /// not fail.
        /// </summary>
        private static List<StatusLogCounter> GetCounters(UsbPrinterData printerInfo)
        {
            List<StatusLogCounter> counters = new List<StatusLogCounter>();
            foreach (UsbCounter counterInfo in printerInfo.Counters)
            {
                if (!int.TryParse(counterInfo.Number, out int number))
                {
                    number = 0;
                }

                if (!int.TryParse(counterInfo.NumberBlack, out int numberBlack))
                {
                    numberBlack = 0;
                }

                if (!int.TryParse(counterInfo.NumberColor, out int numberColor))
                {
                    numberColor = 0;
                }

                var counter = new StatusLogCounter
                {
                    CounterNumber = number,
                    CounterNumberBlack = numberBlack,
                    CounterNumberColor = numberColor,
                    CounterType = counterInfo.Type,
                    DateTimeRead = DateTime.Now
                };

                counters.Add(counter);
            }

            return counters;
        }

        /// <summary>
        /// Wraps the factory's single optional reading in a list: no elements when the factory
        /// returns null, for example when the printer has no counters, and one element otherwise.
        /// </summary>
        private List<StatusLogSupplyReading> GetSupplies(List<StatusLogCounter> countersList, UsbPrinterData printerInfo)
        {
            List<StatusLogSupplyReading> supplyReadings = new List<StatusLogSupplyReading>();

            StatusLogSupplyReading? supplyReading = supplyReadingFactory.Create(printerInfo, countersList);
            if (supplyReading != null)
            {
                supplyReadings.Add(supplyReading);
            }

            return supplyReadings;
        }
    }
}
