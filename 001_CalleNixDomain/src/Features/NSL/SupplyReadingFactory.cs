/*
 * Turns a printer's supplies and its parsed counters into a single supply reading. The reading
 * carries a total page count and a color page count taken from the counters, plus one historic
 * entry for each supply. The color count comes from a chain of fallbacks over the counter types.
 * Null is returned when either input is null or when there are no counters to derive the totals
 * from.
 */
using CalleNix.Domain.Models;
using System;
using System.Collections.Generic;
using Logger = Serilog.Log;

namespace CalleNix.Domain.Features.NSL;

public class SupplyReadingFactory : ISupplyReadingFactory
{
    public StatusLogSupplyReading Create(PrinterInfo printerInfo, List<StatusLogCounter> counters)
    {
        if (printerInfo is null || counters is null)
        {
            return null;
        }

        StatusLogSupplyReading supplyReading = new()
        {
            DateTimeRead = DateTime.Now
        };

        // GenerateProductionCounter returns null only for a null or empty counter list, so a
        // printer with supplies but no counters gets no reading and an error in the log.
        var productionCounter = GenerateProductionCounter(counters);
        if (productionCounter is null)
        {
            Logger.Error("Printer {0} has a null production counter", printerInfo.PrinterName);
            return null;
        }

        supplyReading.CounterTotal = productionCounter.CounterNumber;
        supplyReading.CounterColor = productionCounter.CounterNumberColor;

        // Supply percent and capacity strings that are not plain integers become 0, and the entry
        // is still added rather than skipped.
        foreach (var supply in printerInfo.Supplies)
        {
            if (!int.TryParse(supply.StatusPercent, out var suppNumber))
            {
                suppNumber = 0;
            }

            if (!int.TryParse(supply.MaxCapacity, out var maxCapacity))
            {
                maxCapacity = 0;
            }

            StatusLogSupplyHistoric supplyHistoric = new()
            {
                SupplyType = supply.Type,
                SupplyColor = supply.ColorType,
                SerialNumber = supply.SerialNumber,
                StatusPercent = suppNumber,
                ModelName = supply.ModelName,
                MaxCapacity = maxCapacity,
                PartNumber = supply.PartNumber,
                DateTimeRead = DateTime.Now
            };

            supplyReading.SuppliesHistorics.Add(supplyHistoric);
        }

        return supplyReading;
    }

    /// <summary>
    /// The total comes only from the first "General" counter and stays 0 if there is none. The
    /// color count uses the first "Total" counter whose color value is above 0, and that value
    /// replaces the General color and returns at once. Otherwise the General color is kept, and if
    /// it is still 0 the billable counters are used. For example, General(1000, color 0), Print
    /// color 120 and Copy color 30 give total 1000 and color 150.
    /// </summary>
    private static StatusLogCounter GenerateProductionCounter(List<StatusLogCounter> counters)
    {
        if (counters is null || counters.Count == 0)
        {
            return null;
        }

        StatusLogCounter newCounter = new();
        foreach (var counter in counters)
        {
            if (counter.CounterType.Equals("General", StringComparison.Ordinal))
            {
                newCounter.CounterNumber = counter.CounterNumber;
                newCounter.CounterNumberColor = counter.CounterNumberColor;
                break;
            }
        }

        // The match on the type name is ordinal and case sensitive, so "total" does not count.
        foreach (var counter in counters)
        {
            if (counter.CounterType.Equals("Total", StringComparison.Ordinal) && counter.CounterNumberColor > 0)
            {
                newCounter.CounterNumberColor = counter.CounterNumberColor;
                return newCounter;
            }
        }

        if (newCounter.CounterNumberColor == 0)
        {
            newCounter.CounterNumberColor = GetColorValueByBillableCounters(counters);
        }

        return newCounter;
    }

    /// <summary>
    /// Sums the color values of the "Print", "Copy" and "FaxReceived" counters. Only when that sum
    /// is 0 does it fall back to the color value of the first "Engine_Cycles" counter, and it
    /// returns 0 if there is neither.
    /// </summary>
    private static int GetColorValueByBillableCounters(List<StatusLogCounter> counters)
    {
        var colorPrintedCounts = 0;
        foreach (var counter in counters)
        {
            if (counter.CounterType.Equals("Print", StringComparison.Ordinal))
            {
                colorPrintedCounts += counter.CounterNumberColor;
            }
            else if (counter.CounterType.Equals("Copy", StringComparison.Ordinal))
            {
                colorPrintedCounts += counter.CounterNumberColor;
            }
            else if (counter.CounterType.Equals("FaxReceived", StringComparison.Ordinal))
            {
                colorPrintedCounts += counter.CounterNumberColor;
            }
        }

        if (colorPrintedCounts > 0)
        {
            return colorPrintedCounts;
        }

        foreach (var counter in counters)
        {
            if (counter.CounterType.Equals("Engine_Cycles", StringComparison.Ordinal))
            {
                return counter.CounterNumberColor;
            }
        }

        return colorPrintedCounts;
    }
}
