/*
 * Persistence contract for locally stored printer devices. It has single-item and range versions
 * of add, update and remove, a call that repopulates from a full list, and a separate SaveChanges.
 * Lookups by id or name may return null.
 */
namespace CalleNix.Domain.Commons.Database.Repositories;

using CalleNix.Domain.Models.Entities.LocalSettings;
using System.Threading;

public interface IPrinterDeviceEntityRepository
{
    Task Add(PrinterDeviceEntity printerDevice, CancellationToken cToken);
    Task Update(PrinterDeviceEntity printerDevice, CancellationToken cToken);
    Task Delete(PrinterDeviceEntity printerDevice, CancellationToken cToken);
    Task<PrinterDeviceEntity?> GetById(int printerDeviceId, CancellationToken cToken);
    Task<PrinterDeviceEntity?> GetByName(string printerName, CancellationToken cToken);
    Task DeleteByName(string printerName, CancellationToken cToken);
    Task<List<PrinterDeviceEntity>> GetAll(CancellationToken cToken);

    /// <summary>
    /// A second way to read every device, offered next to GetAll, whose results feed the range and
    /// repopulate calls below.
    /// </summary>
    Task<List<PrinterDeviceEntity>> GetAllAsNoTracking(CancellationToken cToken);
    Task UpdateRange(List<PrinterDeviceEntity> range, CancellationToken cToken);
    Task AddRange(List<PrinterDeviceEntity> range, CancellationToken cToken);
    Task RemoveRange(List<PrinterDeviceEntity> range, CancellationToken cToken);
    Task RepopulateDatabase(List<PrinterDeviceEntity> entities, CancellationToken cToken);
    Task SaveChanges(CancellationToken cToken);
}
