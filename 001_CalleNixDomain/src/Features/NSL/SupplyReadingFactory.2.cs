/*
 * Builds the single supply reading for one printer. The printer's parsed counters are reduced to
 * one production counter that supplies the total and colour figures. Then one historic entry is
 * added per supply, with its percentage and capacity parsed to integers. No reading is returned
 * when either input is null or the counter list is empty.
 */
using System;
using System.Collections.Generic;
using CalleNix.Domain.Models;
using Serilog;

namespace CalleNix.Domain.Features.NSL
{
    public class SupplyReadingFactory : ISupplyReadingFactory
    {
        public StatusLogSupplyReading? Create(UsbPrinterData printerInfo, List<StatusLogCounter> counters)
        {
            if (printerInfo == null || counters == null)
            {
                return null;
            }

            var supplyReading = new StatusLogSupplyReading
            {
                DateTimeRead = DateTime.Now
            };

            // GenerateProductionCounter returns null only for a null or empty list. In that case
            // the printer is logged as an error and no reading is produced.
            StatusLogCounter? productionCounter = GenerateProductionCounter(counters);
            if (productionCounter == null)
            {
                Log.Error("Printer {0} has a null production counter", printerInfo.QueueName);
                return null;
            }

            supplyReading.CounterTotal = productionCounter.CounterNumber;
            supplyReading.CounterColor = productionCounter.CounterNumberColor;

            foreach (var supplyInfo in printerInfo.Supplies)
            {
                // Unparseable or out-of-range percentages and capacities are stored as 0. For
                // example, "80%" becomes 0 because TryParse does not accept the percent sign.
                if (!int.TryParse(supplyInfo.StatusPercent, out int statusPercent))
                {
                    statusPercent = 0;
                }

                if (!int.TryParse(supplyInfo.MaxCapacity, out int maxCapacity))
                {
                    maxCapacity = 0;
                }

                var supplyHist = new StatusLogSupplyHistoric
                {
                    SupplyType = supplyInfo.Type,
                    SupplyColor = supplyInfo.ColorType,
                    SerialNumber = supplyInfo.SerialNumber,
                    StatusPercent = statusPercent,
                    ModelName = supplyInfo.ModelName,
                    MaxCapacity = maxCapacity,
                    PartNumber = supplyInfo.PartNumber,
                    DateTimeRead = DateTime.Now
                };

                supplyReading.SuppliesHistorics.Add(supplyHist);
            }

            return supplyReading;
        }

        /// <summary>
        /// The total comes only from the first counter typed "General"; if there is none, it keeps
        /// a new StatusLogCounter's value. Colour is chosen in this order: the first "Total"
        /// counter with colour above 0; else a non-zero General colour; else the billable fallback.
        /// Example: General 1000/0 plus Total colour 300 gives 1000 and 300. General 1000/0 with
        /// Print colour 100, Copy colour 50 and no Total gives 1000 and 150. Type names are
        /// compared ordinally, so case must match exactly.
        /// </summary>
        private static StatusLogCounter? GenerateProductionCounter(List<StatusLogCounter> counters)
        {
            if (counters == null || counters.Count == 0)
            {
                return null;
            }

            var productionCounter = new StatusLogCounter();
            foreach (StatusLogCounter counter in counters)
            {
                if (counter.CounterType.Equals("General", StringComparison.Ordinal))
                {
                    productionCounter.CounterNumber = counter.CounterNumber;
                    productionCounter.CounterNumberColor = counter.CounterNumberColor;
                    break;
                }
            }

            foreach (StatusLogCounter counter in counters)
            {
                if (counter.CounterType.Equals("Total", StringComparison.Ordinal) && counter.CounterNumberColor > 0)
                {
                    productionCounter.CounterNumberColor = counter.CounterNumberColor;
                    return productionCounter;
                }
            }

            // Reached only when no Total counter has colour above 0; a non-zero General colour is
            // kept as it is.
            if (productionCounter.CounterNumberColor == 0)
            {
                productionCounter.CounterNumberColor = GetColorValueByBillableCounters(counters);
            }

            return productionCounter;
        }

        /// <summary>
        /// Adds up the colour values of every Print, Copy and FaxReceived counter. If that sum is
        /// not above 0, it uses the colour of the first Engine_Cycles counter instead, and returns
        /// the sum when there is none.
        /// </summary>
        private static int GetColorValueByBillableCounters(List<StatusLogCounter> counters)
        {
            var colorCounterValue = 0;
            foreach (StatusLogCounter counter in counters)
            {
                if (counter.CounterType.Equals("Print", StringComparison.Ordinal))
                {
                    colorCounterValue += counter.CounterNumberColor;
                }
                else if (counter.CounterType.Equals("Copy", StringComparison.Ordinal))
                {
                    colorCounterValue += counter.CounterNumberColor;
                }
                else if (counter.CounterType.Equals("FaxReceived", StringComparison.Ordinal))
                {
                    colorCounterValue += counter.CounterNumberColor;
                }
            }

            if (colorCounterValue > 0)
            {
                return colorCounterValue;
            }

            foreach (StatusLogCounter counter in counters)
            {
                if (counter.CounterType.Equals("Engine_Cycles", StringComparison.Ordinal))
                {
                    return counter.CounterNumberColor;
                }
            }

            return colorCounterValue;
        }
    }
}
