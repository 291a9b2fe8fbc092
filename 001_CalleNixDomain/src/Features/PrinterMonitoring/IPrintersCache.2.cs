/*
 * Declares a printer cache that can be queried by id, by name and by network address. Single
 * lookups return a found flag plus an out PrinterInfo, and the id lookups come in plain and
 * Copy-suffixed forms.
 */
using CalleNix.Domain.Models;
using System.Collections.Generic;

namespace CalleNix.Domain.Features.PrinterMonitoring;

public interface IPrintersCache
{
    void AddOrUpdate(PrinterInfo printerInfo);
    void Remove(string printerName);
    bool GetCacheById(string printerId, out PrinterInfo output);
    bool GetCacheByIdCopy(string printerId, out PrinterInfo output);
    bool GetCacheByName(string printerName, out PrinterInfo output);
    Dictionary<string, PrinterInfo> GetAllCacheByIdCopy();
    Dictionary<string, PrinterInfo> GetAllCacheById();
    Dictionary<string, PrinterInfo> GetAllCacheByName();
    bool GetByAddress(string networkAddress, out PrinterInfo output);
}
